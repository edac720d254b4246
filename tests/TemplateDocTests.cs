using System.IO;
using Xunit;

namespace Tests
{
    public class TemplateDocTests
    {
        static readonly string Exe = Mono.Exe("002_APPTEMPLATEDOC", "APP_TEMPLATE_DOC");

        [Fact]
        public void HelpPrintsUsage()
        {
            string output = Mono.Run(Exe, Mono.NewDirectory(), null, "--help");

            Assert.StartsWith("APP_TEMPLATE_DOC.exe --in in.doc --out out.doc --temp temp.doc", output);
            Assert.Contains(" --temp path to template file", output);
        }

        [Fact]
        public void PastesTheDocumentIntoTheTemplateUnderANewName()
        {
            string dir = Mono.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "in.txt"), "Offer 17\nprices in PLN\n");
            File.WriteAllText(Path.Combine(dir, "template.txt"), "Company letterhead\n");

            string output = Mono.Run(Exe, dir, null, "--in", "in.txt", "--out", "out.txt", "--temp", "template.txt");

            Assert.Equal("Converted", output.Trim());
            // The input's text ends up ahead of the template's text in the file saved under the
            // --out name.
            Assert.Equal("Offer 17\nprices in PLN\nCompany letterhead\n", File.ReadAllText(Path.Combine(dir, "out.txt")));
            // The template file itself is left as it was.
            Assert.Equal("Company letterhead\n", File.ReadAllText(Path.Combine(dir, "template.txt")));
        }

        [Fact]
        public void MissingDocumentPrintsTheErrorAndWritesNothing()
        {
            string dir = Mono.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "template.txt"), "Company letterhead\n");

            string output = Mono.Run(Exe, dir, null, "--in", "missing.txt", "--out", "out.txt", "--temp", "template.txt");

            // The exception's name reaches standard output, the only stream Run returns.
            Assert.Contains("FileNotFoundException", output);
            Assert.DoesNotContain("Converted", output);
            Assert.False(File.Exists(Path.Combine(dir, "out.txt")));
        }
    }
}

/*
 * Runs the built APP_MACROLOGIC under mono against an ODBC data source that each test writes into
 * its own directory, with a stub driver and a tab-separated stock file. DataSource has to run
 * before Run, so that the ini files and the stock file exist when the program connects. The
 * ODBCSYSINI setting it returns is what points the driver manager at those files. The tests check
 * the usage text, the XML written for one base, and that a rejected password leaves no output
 * file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class MacrologicTests
    {
        static readonly string Exe = Mono.Exe("001_APPMACROLOGIC", "APP_MACROLOGIC");

        // A DSN magfakt of the test's own: the stand-in driver, the code's default user and password, a stock file.
        static Dictionary<string, string> DataSource(string dir, string stock)
        {
            // Registers the driver name magfakt against the stub library, and odbc.ini below then
            // defines a DSN of the same name that uses it.
            File.WriteAllText(Path.Combine(dir, "odbcinst.ini"),
                "[magfakt]\nDriver = " + Path.Combine(Mono.Root, "stubs", "magfakt", "libmagfakt.so") + "\n");
            File.WriteAllText(Path.Combine(dir, "odbc.ini"),
                "[magfakt]\nDriver = magfakt\nUID = emag\nPWD = YOUR_PASSWORD\nStock = " + Path.Combine(dir, "stock.txt") + "\n");
            File.WriteAllText(Path.Combine(dir, "stock.txt"), stock);
            return new Dictionary<string, string> { { "ODBCSYSINI", dir } };
        }

        [Theory]
        [InlineData("--help")]
        [InlineData()]
        public void PrintsUsageForHelpOrNoSwitch(params string[] args)
        {
            string output = Mono.Run(Exe, Mono.NewDirectory(), null, args);

            Assert.StartsWith("APP_MACROLOGIC.exe --base ZALVERIX-CA --out zalverix_ca.xml", output);
            Assert.Contains(" --psw password", output);
        }

        [Fact]
        public void ExportsTheChosenBaseWithUnitPrices()
        {
            string dir = Mono.NewDirectory();
            Dictionary<string, string> env = DataSource(dir,
                "ZALVERIX-06\tR-1K\t100\t5\t0.05\tResistor 1k\n" +
                "ZALVERIX-CA\tC-10U\t12.75\t51\t4.1\tCapacitor 10uF\n" +
                "ZALVERIX-CA\tIC-555\t0\t0\t3.5\tTimer 555\n");

            string output = Mono.Run(Exe, dir, env, "--base", "ZALVERIX-CA", "--out", "zalverix_ca.xml");

            Assert.Equal("Done", output.Trim());
            XElement root = XDocument.Load(Path.Combine(dir, "zalverix_ca.xml")).Root;
            Assert.Equal("app_mat_database", root.Name.LocalName);
            Assert.NotNull(root.Element("update"));
            XElement group = Assert.Single(root.Elements("d_group"));
            Assert.Equal("BAZA", (string)group.Attribute("name"));
            List<XElement> items = group.Elements("material").ToList();
            // Only rows of the chosen base appear, in the order they have in the file, so the
            // ZALVERIX-06 row is left out.
            Assert.Equal(new[] { "C-10U", "IC-555" }, items.Select(m => (string)m.Element("d_ktm")));
            Assert.Equal(new[] { "Capacitor 10uF", "Timer 555" }, items.Select(m => (string)m.Element("d_name")));
            // The 12.75 in the third column comes out as the whole 12, and dividing the 51 of the
            // fourth column by that 12 gives the 4.25 expected next.
            Assert.Equal(new[] { "12", "0" }, items.Select(m => (string)m.Element("d_inWarehouse")));
            // value / whole quantity, and the average price where nothing is in stock
            Assert.Equal(new[] { "4.25", "3.5" }, items.Select(m => (string)m.Element("d_price")));
            Assert.Equal(new[] { "4.1", "3.5" }, items.Select(m => (string)m.Element("d_averagePrice")));
            foreach (string name in new[] { "informations", "manufacturers", "suppliers" })
                Assert.True(items.All(m => m.Element(name) != null && m.Element(name).IsEmpty));
        }

        [Fact]
        public void WrongPasswordPrintsTheDriversErrorAndWritesNothing()
        {
            string dir = Mono.NewDirectory();
            Dictionary<string, string> env = DataSource(dir, "ZALVERIX-CA\tC-10U\t1\t1\t1\tCapacitor\n");

            string output = Mono.Run(Exe, dir, env, "--base", "ZALVERIX-CA", "--out", "out.xml", "--psw", "wrong");

            // 28000 is the SQLSTATE for a rejected authorization, and the program prints it to
            // standard output.
            Assert.Contains("ERROR [28000]", output);
            Assert.DoesNotContain("Done", output);
            Assert.False(File.Exists(Path.Combine(dir, "out.xml")));
        }
    }
}

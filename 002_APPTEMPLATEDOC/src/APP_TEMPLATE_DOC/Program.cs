/*
 * Copies the whole content of one Word document into a template document and saves the result
 * under a new path, driving a hidden Word instance through COM interop. Main reads the command
 * line through the shared PArgumentsSingleton, makes the three paths absolute and hands them to
 * convert. convert opens the source, updates its fields, copies it through the clipboard into the
 * opened template and saves. It then refreshes fields in the body and in every header and footer,
 * saves again and shuts Word down. Any exception along the way is printed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace APP_TEMPLATE_DOC
{
    class Program
    {
        static void Main(string[] args)
        {
            // Only these four flags are recognised; any other token is kept only when it directly
            // follows one of them.
            List<string> argt = new List<string>();
            List<string> inCmds = new List<string>();
            argt.Add("--in");
            argt.Add("--out");       
            argt.Add("--temp");
            argt.Add("--help");
            foreach(string str in args){
                inCmds.Add(str);                
            }             
            // Loads the parsed flags into the process-wide instance that the lookups below read.
            PArgumentsSingleton.Instance.load(argt, inCmds);
            try
            {             
                // --help takes precedence over the other flags: for example "--in a.doc --help"
                // prints the usage and converts nothing.
                if (PArgumentsSingleton.Instance.isArg("--help"))
                {
                    Console.WriteLine("APP_TEMPLATE_DOC.exe --in in.doc --out out.doc --temp temp.doc");
                    Console.WriteLine("");
                    Console.WriteLine(" --in path to in file");
                    Console.WriteLine(" --out path to out file");
                    Console.WriteLine(" --temp path to template file");
                    Console.WriteLine(" --help");
                    return;
                }

                // A missing flag yields an empty string, on which Path.GetFullPath throws; the
                // catch below prints that exception instead of converting.
                string in_ = PArgumentsSingleton.Instance.arg("--in");
                string out_ = PArgumentsSingleton.Instance.arg("--out");
                string tem_ = PArgumentsSingleton.Instance.arg("--temp");

                // The paths are boxed as object because the Word interop methods take their
                // arguments as ref object.
                object filepath = Path.GetFullPath(in_);
                object saveto = Path.GetFullPath(out_);
                object temp   = Path.GetFullPath(tem_);

                convert(ref filepath, ref saveto, ref temp);

                Console.WriteLine("Converted");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        static void convert(ref object filepath, ref object saveto, ref object temp)
        {
            // Missing.Value leaves each optional interop argument at Word's own default.
            object paramMissing = System.Reflection.Missing.Value;
            Microsoft.Office.Interop.Word.Application word_app = new
            Microsoft.Office.Interop.Word.Application();
            Microsoft.Office.Interop.Word.Document aDoc = null;
            Microsoft.Office.Interop.Word.Document bDoc = null;
            object confirmConversions = false;
            object visible = false;
            // false is wdDoNotSaveChanges: hidden Word can't ask whether to save, and the source
            // stays as it is on disk after its fields were updated.
            object noSave = false;

            try
            {
                word_app.Visible = false;
                aDoc = word_app.Documents.Open(ref filepath, ref paramMissing, ref confirmConversions, ref paramMissing,
                ref paramMissing, ref paramMissing, ref paramMissing, ref
                paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                ref visible, ref paramMissing, ref paramMissing, ref paramMissing,
                ref paramMissing);

                // The source's fields are updated before copying so that the pasted text carries
                // their current results.
                aDoc.Activate();
                aDoc.Fields.Update();
                aDoc.ActiveWindow.Selection.WholeStory();
                aDoc.ActiveWindow.Selection.CopyFormat();            
                // The copy goes through the system clipboard, so nothing may replace the
                // clipboard's content before the Paste into the template.
                aDoc.ActiveWindow.Selection.Copy();
                bDoc = word_app.Documents.Open(ref temp, ref paramMissing, ref paramMissing,
                ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                ref paramMissing);
                bDoc.Activate();
                // The source content is pasted at the template's current selection, into the
                // template's body.
                bDoc.ActiveWindow.Selection.Paste();
                // The result is written to the output path first; the later SaveAs writes the
                // refreshed fields over the same file.
                bDoc.SaveAs(ref saveto, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing);

                // Document.Fields covers the main text only, so header and footer fields are
                // reached through each section's Headers and Footers collections; the body fields
                // are updated once per section.
                foreach (Microsoft.Office.Interop.Word.Section s in bDoc.Sections)
                {
                    bDoc.Fields.Update();
                    Microsoft.Office.Interop.Word.HeadersFooters head_list = s.Headers;

                    foreach (Microsoft.Office.Interop.Word.HeaderFooter hd in head_list)
                    {
                        Microsoft.Office.Interop.Word.Fields fd = hd.Range.Fields;
                        foreach (Microsoft.Office.Interop.Word.Field f in fd)
                        {
                            f.Update();
                        }
                    }

                    Microsoft.Office.Interop.Word.HeadersFooters foot_list = s.Footers;
                    foreach (Microsoft.Office.Interop.Word.HeaderFooter ft in foot_list)
                    {
                        Microsoft.Office.Interop.Word.Fields fd = ft.Range.Fields;
                        foreach (Microsoft.Office.Interop.Word.Field f in fd)
                        {
                            f.Update();
                        }
                    }
                }


                // This second save stores the updated header and footer fields, so both documents
                // can then close without saving.
                bDoc.SaveAs(ref saveto, ref paramMissing, ref paramMissing, ref paramMissing);

                ((Microsoft.Office.Interop.Word._Document)aDoc).Close(ref noSave, ref paramMissing, ref paramMissing);
                ((Microsoft.Office.Interop.Word._Document)bDoc).Close(ref noSave, ref paramMissing, ref paramMissing);
            }
            finally
            {
                ((Microsoft.Office.Interop.Word._Application)word_app).Quit(ref noSave, ref paramMissing, ref paramMissing);
                // Quit closes Word, and without saving whatever a failure above left open; releasing
                // the reference lets the process exit once nothing else holds it. Only a COM object
                // can be released.
                if (System.Runtime.InteropServices.Marshal.IsComObject(word_app)) System.Runtime.InteropServices.Marshal.ReleaseComObject(word_app);            
            }
        }
    }
}

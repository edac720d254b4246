// Stand-in for Word's automation interface (Microsoft.Office.Interop.Word): Word and its interop
// assembly can't be had here. A document is a plain text file; plain text holds no fields, headers
// or footers, so those collections are empty and CopyFormat has nothing to copy. Only the members
// that APP_TEMPLATE_DOC calls are here.
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        bool Visible { get; set; }
        Documents Documents { get; }
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    // Created with new, as Word's is: C# makes an ApplicationClass where it meets new Application().
    [ComImport, Guid("F4A6B1C2-3D5E-4F60-8A7B-9C0D1E2F3A4B"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    public class ApplicationClass : Application
    {
        /// <summary>
        /// Copy and Paste go through this per-application string, not the system clipboard that
        /// Word's Copy and Paste use.
        /// </summary>
        internal string clipboard = "";

        public ApplicationClass()
        {
            Documents = new Documents(this);
        }

        public bool Visible { get; set; }
        public Documents Documents { get; private set; }

        /// <summary>
        /// Only clears the stub's clipboard and ignores all three arguments, whereas Word's Quit
        /// closes the application and acts on SaveChanges.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            clipboard = null;
        }
    }

    public class Documents
    {
        private readonly ApplicationClass _app;

        internal Documents(ApplicationClass app)
        {
            _app = app;
        }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
            ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate,
            ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return new Document(_app, File.ReadAllText((string)FileName));
        }
    }

    public interface _Document
    {
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public class Document : _Document
    {
        internal readonly ApplicationClass app;
        internal string text;

        internal Document(ApplicationClass application, string content)
        {
            app = application;
            text = content;
            ActiveWindow = new Window(this);
        }

        public Fields Fields { get { return new Fields(); } }
        public Window ActiveWindow { get; private set; }
        public Sections Sections { get { return new Sections(); } }

        /// <summary>
        /// Does nothing here, whereas Word's Activate makes this the active document.
        /// </summary>
        public void Activate()
        {
        }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments,
            ref object Password, ref object AddToRecentFiles, ref object WritePassword,
            ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter,
            ref object Encoding, ref object InsertLineBreaks, ref object AllowSubstitutions,
            ref object LineEnding, ref object AddBiDiMarks)
        {
            SaveAs(ref FileName, ref FileFormat, ref LockComments, ref Password);
        }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments,
            ref object Password)
        {
            // Writes the text unchanged whatever FileFormat holds, whereas Word saves in the
            // requested format.
            File.WriteAllText((string)FileName, text);
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // Never saves, whatever SaveChanges says, whereas Word's Close can save the document
            // first.
            text = null;
        }
    }

    public class Window
    {
        internal Window(Document doc)
        {
            Selection = new Selection(doc);
        }

        public Selection Selection { get; private set; }
    }

    public class Selection
    {
        private readonly Document _doc;
        private int _start;
        private int _end;

        internal Selection(Document doc)
        {
            _doc = doc;
        }

        public void WholeStory()
        {
            _start = 0;
            _end = _doc.text.Length;
        }

        public void CopyFormat()
        {
        }

        public void Copy()
        {
            _doc.app.clipboard = _doc.text.Substring(_start, _end - _start);
        }

        public void Paste()
        {
            string pasted = _doc.app.clipboard;
            _doc.text = _doc.text.Substring(0, _start) + pasted + _doc.text.Substring(_end);
            _start = _end = _start + pasted.Length;
        }
    }

    public class Sections
    {
        public IEnumerator GetEnumerator()
        {
            return new[] { new Section() }.GetEnumerator();
        }
    }

    public class Section
    {
        public HeadersFooters Headers { get { return new HeadersFooters(); } }
        public HeadersFooters Footers { get { return new HeadersFooters(); } }
    }

    public class HeadersFooters
    {
        public IEnumerator GetEnumerator()
        {
            return new[] { new HeaderFooter() }.GetEnumerator();
        }
    }

    public class HeaderFooter
    {
        public Range Range { get { return new Range(); } }
    }

    public class Range
    {
        public Fields Fields { get { return new Fields(); } }
    }

    public class Fields
    {
        public IEnumerator GetEnumerator()
        {
            return new Field[0].GetEnumerator();
        }

        public void Update()
        {
        }
    }

    public class Field
    {
        public void Update()
        {
        }
    }
}

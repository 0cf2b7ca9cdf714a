// Stand-in for Actipro's SyntaxEditor control, which can't be had here: a plain editable
// multi-line text box with the members the program calls. No colouring: a renderer is not rebuilt.
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ActiproSoftware.SyntaxEditor
{
    public enum SyntaxEditorSplitType
    {
        None,
        DualHorizontal,
        DualVertical,
        FourWay
    }

    /// <summary>
    /// Plain stand-in: the editor draws itself as a text box.
    /// </summary>
    public class VisualStudio2005SyntaxEditorRenderer
    {
        public bool ResetAllPropertiesOnSystemColorChange { get; set; }
    }

    public class SyntaxEditor : TextBox
    {
        private Document document;

        public SyntaxEditor()
        {
            Multiline = true;
            ScrollBars = ScrollBars.Both;
            WordWrap = false;
            AcceptsReturn = true;
            AcceptsTab = true;
            Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10F);
            Document = new Document();
        }

        /// <summary>
        /// The document's text is the text shown and typed in this control.
        /// </summary>
        public Document Document
        {
            get
            {
                return document;
            }
            set
            {
                string text = value.Text;
                document = value;
                document.Editor = this;
                Text = text;
            }
        }

        public VisualStudio2005SyntaxEditorRenderer Renderer { get; set; }

        public SyntaxEditorSplitType SplitType { get; set; }
    }

    public class Document
    {
        private string text = "";

        internal SyntaxEditor Editor { get; set; }

        /// <summary>
        /// The language definition last loaded, kept as read.
        /// </summary>
        public XmlDocument Language { get; private set; }

        public string Text
        {
            get
            {
                return Editor != null ? Editor.Text : text;
            }
            set
            {
                text = value ?? "";
                if (Editor != null)
                {
                    Editor.Text = text;
                }
            }
        }

        public void LoadLanguageFromXml(Stream stream, int encryptionKey)
        {
            Language = new XmlDocument();
            Language.Load(stream);
        }
    }
}

// Stand-in for Adobe Reader's ActiveX control (AxAcroPDFLib.AxAcroPDF). Adobe Reader is a host program that can't
// run here, and Mono's AxHost can't make a window (its CreateHandle throws NotSupportedException), so this is a plain
// Control that implements ISupportInitialize and only keeps what it is given: it shows no PDF and prints nothing.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    public class AxAcroPDF : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public string src { get; set; }

        public bool LoadFile(string fileName)
        {
            src = fileName;
            return true;
        }

        public void printWithDialog()
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

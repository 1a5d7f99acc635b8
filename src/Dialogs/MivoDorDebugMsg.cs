/*
 * A resizable form whose public rich text box lets callers display debug text.
 */
using System.Windows.Forms;

namespace MivoDor.Dialogs
{
    public partial class MivoDorDebugMsg : Form
    {
        public MivoDorDebugMsg()
        {
            InitializeComponent();
        }
    }
}

/*
 * A window that shows text in a read-only multiline box. Setting TextPrint replaces the text and
 * clears any selection; if that throws, the box shows "Error text:" followed by the exception
 * message.
 */
using System;
using System.Windows.Forms;

namespace RALNEZO.PosGui
{
    public partial class FormPrint : Form
    {
        public String TextPrint
        {
            set
            {
                try
                {
                    textBox1.Text = value;
                    textBox1.SelectionLength = 0;
                }
                catch (Exception e)
                {
                    textBox1.Text = @"Error text: " + e.Message;
                }
            }
            get { return textBox1.Text; }
        }
        public FormPrint()
        {
            InitializeComponent();
        }
    }
}

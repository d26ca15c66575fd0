/*
 * Tray-icon form: the constructor only builds the designer components, and its load and resize
 * handlers do nothing.
 */
using System;
using System.Windows.Forms;

namespace AntiHackApp
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        private void Form1_Resize(object sender, EventArgs e)
        {

        }
    }
}

/*
 * Checks the main window through the shared form from Scripts. A compile must fill the four views
 * from the TVM, and the file-name constructor must load the script text. Plugin functions must
 * reach the auto-tips, and stepping must move IP with the views following.
 */
using System.IO;
using System.Linq;
using CodeLeaf;
using Xunit;

namespace Twiggery.Tests
{
    public class FormMainTests
    {
        [Fact]
        public void CompileFillsTheViews()
        {
            // The asserts expect table rows in the order the script first names things: sqrt, then
            // output. "y=" is the script's only string.
            FormMain form = Scripts.Compile("function main()\n{\n    y = sqrt(4);\n    output(\"y=\", y);\n}");
            Assert.Equal(form.tvm.AsmCount, form.asmBox.Items.Count);
            Assert.Equal("HAL", form.asmBox.Items[0].SubItems[1].Text);
            Assert.Equal("y=", form.stringTableBox.Items[0].SubItems[1].Text);
            Assert.Equal("sqrt", form.functionTableBox.Items[0].SubItems[1].Text);
            Assert.Equal("output", form.functionTableBox.Items[1].SubItems[1].Text);
        }

        [Fact]
        public void OpensTheScriptItIsGiven()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".twg");
            File.WriteAllText(path, "function main()\n{\n    a = 1;\n}");
            // The path points to a fresh temporary file, so the editor text can only have come
            // from openScript.
            using (FormMain form = new FormMain(path))
                Assert.Equal(File.ReadAllText(path), form.scriptTextBox.Text);
        }

        [Fact]
        public void PluginFunctionsReachAutoComplete()
        {
            Assert.Contains("sqrt", Scripts.Form.scriptTextBox.AutoTip.Items.Cast<AutoTipItem>().Select(item => item.ResultString));
        }

        [Fact]
        public void StepMovesIpAndNamesVariables()
        {
            FormMain form = Scripts.Compile("function main()\n{\n    a = 1;\n    b = a + 2;\n}");
            form.tvm.Stop();
            form.tvm.Step();
            form.tvm.Step();
            form.tvm.Step();
            // After three Step calls the test expects IP 2, asm row 2 selected by the tick handler
            // and the IP in the title. RAM row 0 should be named a, the first variable assigned.
            Assert.Equal(2, form.tvm.IP);
            Assert.True(form.asmBox.Items[2].Selected);
            Assert.Contains("IP: 2", form.Text);
            Assert.Equal("a", form.ramBox.Items[0].SubItems[2].Text);
        }
    }
}

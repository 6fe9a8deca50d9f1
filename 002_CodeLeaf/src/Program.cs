/*
 * Starts a Windows Forms program that either opens an editor form or runs a compiled script. With
 * no arguments it registers the .twg and .tad extensions under HKEY_CLASSES_ROOT so that they open
 * with this executable, then shows the editor. With "-e" it shows the editor and skips
 * registration. Otherwise the arguments are joined into one path: a .twg path opens the editor on
 * that file, and a .tad path is loaded into a TVM and run.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Twiggery;


namespace CodeLeaf
{
    public static class Program
    {
        #region 方法
        /// <summary>
        /// Builds the type key with a "Create" value, a DefaultIcon that points at an icon index in
        /// Twiggery.dll, a description, and a shell\Open\Command entry, then points the extension
        /// key at the type name; registry errors are swallowed.
        /// </summary>
        public static void RelateFileType(string fileExt, string fileTypeName, string fileTypeDesc,string icoIndex)
        {
            RegistryKey hkey;
            string str = fileTypeName;
            string description = fileTypeDesc;

            RegistryKey subKey = null;
            bool flag = true;
            try
            {
                // If the key exists but has no "Create" value, ToString throws and the catch
                // leaves flag true, so the key is written over without being deleted first.
                subKey = Registry.ClassesRoot.OpenSubKey(str);
                if (subKey == null)
                {
                    flag = true;
                }
                else if (subKey.GetValue("Create").ToString() == Application.ExecutablePath.ToString())
                {
                    flag = false;
                }
                else
                {
                    // A key that names another executable is deleted whole, so none of its old
                    // subkeys survive the rewrite.
                    Registry.ClassesRoot.DeleteSubKeyTree(str);
                    flag = true;
                }
            }
            catch
            {
                flag = true;
            }
            if (subKey != null) subKey.Close();
            if (flag)
            {
                try
                {
                    hkey = Registry.ClassesRoot.CreateSubKey(str);
                    hkey.SetValue("Create", Application.ExecutablePath.ToString());

                    string iconPath = Application.StartupPath + "\\Twiggery.dll," + icoIndex;
                    RegistryKey iconKey = hkey.CreateSubKey("DefaultIcon");
                    iconKey.SetValue("", iconPath);
                    iconKey.Close();

                    hkey.SetValue("", description);
                    // Each using disposes the parent once its child is opened, so only the Command
                    // key is still open when it is closed below.
                    using (RegistryKey parent = hkey) hkey = parent.CreateSubKey("Shell");
                    using (RegistryKey parent = hkey) hkey = parent.CreateSubKey("Open");
                    using (RegistryKey parent = hkey) hkey = parent.CreateSubKey("Command");

                    // Quoting both parts keeps paths with spaces whole; for example, an executable
                    // at C:\A B\x.exe gives "C:\A B\x.exe" "%1".
                    hkey.SetValue("", "\"" + Application.ExecutablePath.ToString() + "\" \"%1\"");
                    hkey.Close();

                    str = fileExt;
                    description = fileTypeName;
                    hkey = Registry.ClassesRoot.CreateSubKey(str);
                    hkey.SetValue("", description);
                    hkey.Close();
                }
                catch { }
            }
        }
        /// <summary>
        /// Uses exact, case-sensitive equality, so "-E" does not match "-e".
        /// </summary>
        public static bool Contains(string[] strs, string str)
        {
            foreach (string item in strs)
            {
                if (item.Equals(str))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 0)
            {
                RelateFileType(".twg", "Twiggery Script", "Source code of Twiggery script language", "0");
                RelateFileType(".tad", "Twiggery Complied", "Compiled bytecode of Twiggery script language", "0");
                Application.Run(new FormMain());
            }
            else
            {
                if (Contains(args, "-e") == true)
                {
                    Application.Run(new FormMain());
                }
                else
                {
                    // Arguments are joined with single spaces, so a path that the shell split at
                    // its spaces is rebuilt.
                    string TWName = string.Join(" ", args);
                    // Lowercasing makes the check case-insensitive, so "Demo.TWG" opens in the
                    // editor; a path with neither extension ends the program without doing
                    // anything.
                    if (TWName.ToLower().EndsWith(".twg"))
                    {
                        Application.Run(new FormMain(TWName));
                    }
                    else
                    {
                        if (TWName.ToLower().EndsWith(".tad"))
                        {
                            TVM rvm = new TVM();
                            // Plugins come from the folder beside the executable, not from the
                            // script's folder.
                            string plugins = new System.IO.FileInfo(Application.ExecutablePath).Directory.FullName + "\\Plugins";
                            TVM.ClearPlugins();
                            TVM.LoadPlugins(plugins, rvm);
                            // The typed path is made full before the working directory becomes
                            // the script's folder, so Load still finds the file.
                            TWName = System.IO.Path.GetFullPath(TWName);
                            Environment.CurrentDirectory = new System.IO.FileInfo(TWName).Directory.ToString();
                            try
                            {
                                rvm.Initialize();
                                rvm.Load(TWName);
                                rvm.Run();
                            }
                            catch (Exception exp)
                            {
                                // Only one level of InnerException is unwrapped, which shows the
                                // underlying message when the script run wraps its error.
                                string msg = (exp.InnerException != null) ? (exp.InnerException.Message) : exp.Message;
                                ScriptCommon.Msg(msg, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }

                }
            }
        }
    }
}

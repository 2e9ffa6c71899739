/*
 * Reads installation settings once from HKEY_LOCAL_MACHINE in the static constructor and exposes
 * them through read-only static properties. Demo mode starts on and is switched off when any of
 * six product subkeys exists, in either the native or the Wow6432Node view. The vendor root key
 * supplies the port block and use lists (native view only) and an assembly name, which is kept
 * only when it equals "CA". Each lookup sits in its own try block, so one failing key does not
 * stop the others.
 */
using System;
using Microsoft.Win32;

namespace ThyroWCFLibrary.HelperClass
{
    static class MyRegistry
    {
        private static Boolean s_bDemo;
        /// <summary>
        /// Default assembly name, used when no registry value is found or the found value is
        /// anything other than "CA".
        /// </summary>
        private static String s_strAssembly = "QUAVIRA";
        /// <summary>
        /// Start as empty arrays, not null, so callers can enumerate them even when the registry
        /// holds no list.
        /// </summary>
        private static String[] s_astrPortBlock = new String[0];
        private static String[] s_astrPortUse = new String[0];

        static MyRegistry()
        {
            // Assume demo mode until one of the product subkeys below is found.
            s_bDemo = true;

            try
            {
                RegistryKey rkLocalMachine = Registry.LocalMachine;
                RegistryKey rkAPS;

                // 32 bit
                try
                {
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\LANNEREL Power Solutions GmbH\\Thyro-Tool AX");
                    if (rkAPS != null)
                    {
                        s_bDemo = false;
                        rkAPS.Close();
                    }
                }
                catch { }

                try
                {
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\BriraDex\\Thyro-Tool AX");
                    if (rkAPS != null)
                    {
                        s_bDemo = false;
                        rkAPS.Close();
                    }
                }
                catch { }

                try
                {
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\BriraDex\\Thyro-Tool Pro");
                    if (rkAPS != null)
                    {
                        s_bDemo = false;
                        rkAPS.Close();
                    }
                }
                catch { }

                try
                {
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\BriraDex");
                    if (rkAPS != null)
                    {
                        // The as cast yields null unless the value is a multi-string array, and ??
                        // then keeps the empty default.
                        s_astrPortBlock = (rkAPS.GetValue("PortBlock") as String[]) ?? s_astrPortBlock;
                        s_astrPortUse = (rkAPS.GetValue("PortUse") as String[]) ?? s_astrPortUse;
                        try
                        {
                            // A non-string value makes the cast throw, and the inner catch leaves
                            // the current name unchanged. A string "CA" is kept, while any other
                            // string, such as "XY", becomes the default.
                            Object oValue = rkAPS.GetValue("Assembly");
                            if (oValue != null)
                            {
                                s_strAssembly = (String)oValue;
                                if (!s_strAssembly.Equals("CA"))
                                    s_strAssembly = "QUAVIRA";
                            }
                        }
                        catch { }
                        rkAPS.Close();
                    }
                }
                catch { }

                // 32 bit on 64 bit

                try
                {
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\LANNEREL Power Solutions GmbH\\Thyro-Tool AX");
                    if (rkAPS != null)
                    {
                        s_bDemo = false;
                        rkAPS.Close();
                    }
                }
                catch { }

                try
                {
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\BriraDex\\Thyro-Tool AX");
                    if (rkAPS != null)
                    {
                        s_bDemo = false;
                        rkAPS.Close();
                    }
                }
                catch { }

                try
                {
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\BriraDex\\Thyro-Tool Pro");
                    if (rkAPS != null)
                    {
                        s_bDemo = false;
                        rkAPS.Close();
                    }
                }
                catch { }

                try
                {
                    // This block runs after the native one, so an Assembly value found here
                    // overrides the native result. The port lists are not read in this view.
                    rkAPS = rkLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\BriraDex");
                    if (rkAPS != null)
                    {
                        try
                        {
                            Object oValue = rkAPS.GetValue("Assembly");
                            if (oValue != null)
                            {
                                s_strAssembly = (String)oValue;
                                if (!s_strAssembly.Equals("CA"))
                                    s_strAssembly = "QUAVIRA";
                            }
                        }
                        catch { }
                        rkAPS.Close();
                    }
                }
                catch { }

                // Closes the root key after all lookups, including when individual lookups failed.
                rkLocalMachine.Close();
            }
            catch { }
        }

        /// <summary>
        /// True only if none of the six product subkeys could be opened.
        /// </summary>
        public static Boolean bDemo
        {
            get { return s_bDemo; }
        }

        public static String strAssembly
        {
            get { return s_strAssembly; }
        }

        /// <summary>
        /// Returns the stored array itself, so every caller shares and can modify the same
        /// instance.
        /// </summary>
        public static String[] astrPortBlock
        {
            get { return s_astrPortBlock; }
        }

        public static String[] astrPortUse
        {
            get { return s_astrPortUse; }
        }
    }
}

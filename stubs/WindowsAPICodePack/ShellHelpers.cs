// Stands in for the shell-link helpers that LoginWindow uses with the Windows API Code Pack
// (ShellHelpers: IShellLinkW, IPropertyStore, IPersistFile, CShellLink, ErrorHelper). CShellLink keeps the
// path, arguments and properties it is given and, on Save, writes the shortcut file through the
// Windows Script Host shell object where one exists (the properties stay in memory).
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using MS.WindowsAPICodePack.Internal;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public static class ShellHelpers
    {
        private const uint S_OK = 0;
        private const uint E_FAIL = 0x80004005;

        public interface IShellLinkW
        {
            uint SetPath(string pszFile);

            uint SetArguments(string pszArgs);
        }

        public interface IPropertyStore
        {
            uint SetValue(ref PropertyKey key, PropVariant pv);

            uint Commit();
        }

        public interface IPersistFile
        {
            uint Save(string pszFileName, bool fRemember);
        }

        public class CShellLink : IShellLinkW, IPropertyStore, IPersistFile
        {
            private string mPath = string.Empty;
            private string mArguments = string.Empty;
            private Dictionary<PropertyKey, object> mProperties = new Dictionary<PropertyKey, object>();

            public uint SetPath(string pszFile)
            {
                mPath = pszFile;
                return S_OK;
            }

            public uint SetArguments(string pszArgs)
            {
                mArguments = pszArgs;
                return S_OK;
            }

            public uint SetValue(ref PropertyKey key, PropVariant pv)
            {
                mProperties[key] = pv == null ? null : pv.Value;
                return S_OK;
            }

            /// <summary>
            /// Commit does nothing in this stub, and Save writes only the target path and
            /// arguments, so a property such as the AppUserModel ID never reaches the shortcut
            /// file; the real shell link saves committed properties into the .lnk.
            /// </summary>
            public uint Commit()
            {
                return S_OK;
            }

            public uint Save(string pszFileName, bool fRemember)
            {
                // When WScript.Shell is not registered, this stub returns E_FAIL and writes
                // nothing; the real shell link object does not need it.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null)
                {
                    return E_FAIL;
                }
                try
                {
                    object shell = Activator.CreateInstance(shellType);
                    object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { pszFileName });
                    Type linkType = link.GetType();
                    linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { mPath });
                    linkType.InvokeMember("Arguments", BindingFlags.SetProperty, null, link, new object[] { mArguments });
                    linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
                    return S_OK;
                }
                catch (Exception)
                {
                    return E_FAIL;
                }
            }
        }

        public static class ErrorHelper
        {
            public static void VerifySucceeded(uint hresult)
            {
                if (hresult > 1)
                {
                    throw new Exception("Failed with HRESULT: " + hresult.ToString("X"));
                }
            }
        }
    }
}

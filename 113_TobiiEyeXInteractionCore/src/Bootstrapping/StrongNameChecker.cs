using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Bootstrapping
{
    public static class StrongNameChecker
    {
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StrongNameSignatureVerificationEx(string wszFilePath,
            [MarshalAs(UnmanagedType.U1)] bool fForceVerification,
            [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);

        /// <summary>
        /// True only if the file at path is an assembly whose public key exactly matches the
        /// running assembly's key and whose strong-name signature verifies. An unreadable or
        /// invalid file, or an unsigned one, is logged and gives false instead of throwing.
        /// </summary>
        public static bool IsTobiiSignedAssembly(string path, object errorReporter)
        {
            var tobiiKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
            AssemblyName assemblyName = null;
            try
            {
                assemblyName = AssemblyName.GetAssemblyName(path);
            }
            catch (ArgumentException e)
            {
                errorReporter.LogError("Invalid assembly " + path, e);
            }
            catch (BadImageFormatException e)
            {
                errorReporter.LogError("Invalid assembly " + path, e);
            }
            catch (SecurityException e)
            {
                errorReporter.LogError("The caller does not have path discovery permission for assembly " + path, e);
            }
            catch (FileLoadException e)
            {
                errorReporter.LogError("An assembly or module was loaded twice with two different sets of evidence " + path, e);
            }

            // A null public key means the assembly has no strong name. It is checked before
            // SequenceEqual, which would throw on null.
            bool wasVerified = false;
            if (assemblyName != null &&
                assemblyName.GetPublicKey() != null &&
                assemblyName.GetPublicKey().SequenceEqual(tobiiKey) &&
                StrongNameSignatureVerificationEx(path, true, ref wasVerified) && wasVerified)
            {
                return true;
            }

            return false;
        }
    }
}

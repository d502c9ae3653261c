/*
 * The installer's named resources that code reads as values: the user agreement PDF, embedded
 * from Resources/MtUserAgreement.pdf.
 */
using System.IO;
using System.Reflection;

namespace install.Properties
{
    internal static class Resources
    {
        internal static byte[] MtUserAgreement
        {
            get
            {
                using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("install.Resources.MtUserAgreement.pdf");
                using var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}

// Stand-in for the host's ConversionWrapper, a native library: the password's text form in files.
// Base64 is used here, a reversible form that the runtime gives.
namespace ConversionWrapper
{
    public static class ConversionDllWrapper
    {
        public static string Convert(byte[] data)
        {
            return System.Convert.ToBase64String(data);
        }

        public static byte[] DeConvert(string text)
        {
            return System.Convert.FromBase64String(text);
        }
    }
}

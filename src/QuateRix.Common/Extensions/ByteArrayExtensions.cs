using System.Linq;

namespace QuateRix.Common.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>Each byte in the given format, separated by spaces.</summary>
        public static string ToString(this byte[] bytes, string format)
        {
            return string.Join(" ", bytes.Select(b => b.ToString(format)));
        }
    }
}

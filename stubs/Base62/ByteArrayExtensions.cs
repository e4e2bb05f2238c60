// Stand-in for the Base62-Net package (not served here): the one member that the library calls,
// handing the encoding on to the SimpleBase package.
namespace Base62
{
    public static class ByteArrayExtensions
    {
        /// <summary>Encodes the bytes as Base62 text.</summary>
        public static string ToBase62(this byte[] bytes) => SimpleBase.Base62.Default.Encode(bytes);
    }
}

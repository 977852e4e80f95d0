// Stand-in for MimeTypeMap (extension to MIME type lookup shipped with the web server, not available here): hands on to the MimeTypes package.
using System;

public static partial class MimeTypeMap
{
    // Takes ".png", "png" or a file name; unknown extensions give application/octet-stream.
    public static string GetMimeType(string extension)
    {
        if (extension == null) throw new ArgumentNullException(nameof(extension));
        return StandIn.MimeTypes.GetMimeType(extension.Contains(".") ? extension : "." + extension);
    }
}

using System.Collections.Generic;

namespace Metin2Launcher.Models
{
    // The patch server's manifest.json: every file of the client, its path relative to the game
    // folder (with '/'), its size and the hex MD5 of its bytes.
    internal sealed class PatchManifest
    {
        public List<PatchFile> Files { get; set; }
    }

    internal sealed class PatchFile
    {
        public string Path { get; set; }
        public long Size { get; set; }
        public string Md5 { get; set; }
    }
}

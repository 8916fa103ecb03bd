/*
 * Static pass-throughs to System.IO.File for checking whether a path exists and deleting it.
 */
using System.IO;

namespace QuareVia {
    public static class FileHelper {
        public static bool FileExists(string path) {
            return File.Exists(path);
        }

        public static void FileDelete(string path) {
            File.Delete(path);
        }
    }
}

/*
 * Gives each call its own directory under the system temp path, named by a new GUID, so tests do
 * not collide on files; TempFile writes the given text into such a directory.
 */
namespace Tests
{
    internal static class TestUtil
    {
        internal static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "MikeShorcutTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string TempFile(string text, string name = "f.txt")
        {
            var path = Path.Combine(NewTempDir(), name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}

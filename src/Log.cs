/*
 * Appends timestamped lines to turbo-log.txt. The file sits under ModRoot, or under the temp
 * directory when ModRoot is null or empty, and the path is recomputed on every call. A lock
 * serializes concurrent writers, and any IO failure is swallowed.
 */
using System.Text;

namespace TurboLogistics;

/// <summary>写到 Mod 目录下的 turbo-log.txt（没有 Mod 目录时写到临时目录）。</summary>
internal static class Log
{
    public static string? ModRoot;
    private static readonly object Gate = new();

    private static string PathFile =>
        Path.Combine(string.IsNullOrEmpty(ModRoot) ? Path.GetTempPath() : ModRoot, "turbo-log.txt");

    public static void Write(string line)
    {
        try
        {
            lock (Gate)
            {
                File.AppendAllText(PathFile,
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + line + Environment.NewLine, Encoding.UTF8);
            }
        }
        catch
        {
            // 日志写不了就算了，别拖垮游戏。
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ExtractGARLALIO.Helpers
{
    /// <summary>
    /// Static utility to find duplicate PDF files (by SHA256 content) and move duplicates
    /// into a 'Duplicate Files' subfolder inside the destination root. The first encountered
    /// file (ordered by path, case-insensitive) with a unique content is kept at its original
    /// location; subsequent files with the same content are moved into the duplicate subfolder.
    /// </summary>
    internal static class PdfDeduplicator
    {
        /// <summary>
        /// Scan recursively under <paramref name="sourceRoot"/> for PDF files, compute SHA256 for each,
        /// and move duplicates into <paramref name="destRoot"/>\<paramref name="duplicateSubfolderName"/>.
        /// Returns list of paths of files that were moved.
        /// </summary>
        public static List<string> MoveDuplicatePdfs(string sourceRoot, string destRoot, string duplicateSubfolderName = "Duplicate Files")
        {
            if (string.IsNullOrWhiteSpace(sourceRoot)) throw new ArgumentException("sourceRoot must be provided.", nameof(sourceRoot));
            if (string.IsNullOrWhiteSpace(destRoot)) throw new ArgumentException("destRoot must be provided.", nameof(destRoot));
            if (!Directory.Exists(sourceRoot)) throw new DirectoryNotFoundException(sourceRoot);
            if (!Directory.Exists(destRoot)) Directory.CreateDirectory(destRoot);

            // This folder may lie inside sourceRoot; files already in it are skipped during the
            // scan below.
            var destDupDir = Path.Combine(destRoot, duplicateSubfolderName);

            // Clear the contents of an existing duplicates folder to ensure a clean run
            try
            {
                if (Directory.Exists(destDupDir))
                {
                    // delete files first
                    foreach (var f in Directory.GetFiles(destDupDir, "*", SearchOption.AllDirectories))
                    {
                        try { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); }
                        catch (Exception exDel) { Console.WriteLine("Warning: unable to delete '" + f + "': " + exDel.Message); }
                    }

                    // then delete directories (deepest first)
                    var dirs = Directory.GetDirectories(destDupDir, "*", SearchOption.AllDirectories)
                        .OrderByDescending(d => d.Length).ToList();
                    foreach (var d in dirs)
                    {
                        try { Directory.Delete(d, recursive: false); } catch { }
                    }
                }
                else
                {
                    Directory.CreateDirectory(destDupDir);
                }
            }
            catch (Exception exReset)
            {
                Console.WriteLine("Warning: failed to reset duplicates folder '" + destDupDir + "': " + exReset.Message);
                // attempt to ensure destination exists
                Directory.CreateDirectory(destDupDir);
            }

            var moved = new List<string>();
            var seenHashes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Enumerate PDFs and order deterministically
            var files = Directory.GetFiles(sourceRoot, "*.pdf", SearchOption.AllDirectories).ToList();
            // deterministic ordering
            files = files.OrderBy(p => p, StringComparer.OrdinalIgnoreCase).ToList();

            foreach (var filePath in files)
            {
                // skip anything already inside the duplicate folder
                if (IsPathUnderDirectory(Path.GetDirectoryName(filePath) ?? string.Empty, destDupDir)) continue;

                string hash;
                try
                {
                    hash = ComputeSha256Hash(filePath);
                }
                catch (Exception exHash)
                {
                    Console.WriteLine("Warning: failed to hash '" + filePath + "': " + exHash.Message);
                    // A file that cannot be read is neither kept as the reference copy nor moved.
                    continue;
                }

                if (seenHashes.Contains(hash))
                {
                    var fileName = Path.GetFileName(filePath);
                    var targetPath = Path.Combine(destDupDir, fileName);
                    // Duplicates from different folders can share a name; a numbered suffix such
                    // as "a (1).pdf" keeps each one.
                    targetPath = GetUniqueFilePath(targetPath);
                    try
                    {
                        File.Move(filePath, targetPath);
                        moved.Add(targetPath);
                    }
                    catch (Exception exMove)
                    {
                        Console.WriteLine("Warning: failed to move duplicate '" + filePath + "' to '" + targetPath + "': " + exMove.Message);
                    }
                }
                else
                {
                    // Only kept files add their hash; a file whose move fails is not added, but
                    // its hash is already present, so later copies are still moved.
                    seenHashes.Add(hash);
                }
            }

            return moved;
        }

        private static string ComputeSha256Hash(string filePath)
        {
            using (var sha256 = SHA256.Create())
            using (var fs = File.OpenRead(filePath))
            {
                var hash = sha256.ComputeHash(fs);
                var sb = new StringBuilder(hash.Length * 2);
                // Upper-case hex of the 32-byte digest, 64 characters; the set compares
                // case-insensitively anyway.
                foreach (var b in hash) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        private static string GetUniqueFilePath(string path)
        {
            if (!File.Exists(path)) return path;
            var dir = Path.GetDirectoryName(path) ?? Directory.GetCurrentDirectory();
            var baseName = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            for (int i = 1; i < int.MaxValue; i++)
            {
                var candidate = Path.Combine(dir, baseName + " (" + i + ")" + ext);
                if (!File.Exists(candidate)) return candidate;
            }
            throw new IOException("Unable to generate a unique file name for " + path);
        }

        private static bool IsPathUnderDirectory(string candidatePath, string parentDir)
        {
            if (string.IsNullOrEmpty(candidatePath) || string.IsNullOrEmpty(parentDir)) return false;
            // A separator is appended to both sides so a path equal to the parent also counts as
            // under it.
            var candidateFull = Path.GetFullPath(candidatePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var parentFull = Path.GetFullPath(parentDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return candidateFull.StartsWith(parentFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}

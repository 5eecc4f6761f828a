/*
 * Static helpers for file work: unpacking zip entries into a flat output folder, converting images
 * by running an external nconvert.exe process, and deleting or creating files and folders.
 * Failures are reported through the ProgressMethods object passed in, which marks the taskbar as
 * failed and shows a message, rather than by throwing. The extract methods also return false on
 * failure. DeleteObject is the gdi32 call that frees bitmap handles, used by the message box
 * window.
 */
using ICSharpCode.SharpZipLib.Zip;
using LanreMex.Properties;
using System;
using System.IO;
using System.Windows.Media;
using System.Diagnostics;

namespace LanreMex {
    class Utils {
        /// <summary>
        /// Frees a GDI object such as the HBITMAP from Bitmap.GetHbitmap, and returns false if the
        /// call fails.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Runs nconvert.exe with no window and returns only after the process has exited.
        /// </summary>
        public static void convertImage(string inputFile, string outputFile, string type) {
            using (Process nconvert = new Process()) {
                nconvert.StartInfo.CreateNoWindow = true;
                nconvert.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                nconvert.StartInfo.FileName = "nconvert.exe";
                // Both paths are quoted so that spaces survive, and type is inserted unquoted.
                // Example: (in.dds, out.png, png) gives -overwrite -o "out.png" -out png "in.dds".
                nconvert.StartInfo.Arguments = String.Format("-overwrite -o \"{0}\" -out {1} \"{2}\"", outputFile, type, inputFile);
                nconvert.Start();
                nconvert.WaitForExit();
            }
        }

        /// <summary>
        /// Extracts the first entry whose path contains file, ignoring case, into outputDir under
        /// its bare file name. Returns false if nothing matched or if writing failed.
        /// </summary>
        public static bool extractFile(string zipFile, string file, string outputDir, ProgressMethods progressMethods, bool suppressErrors = false) {
            using (var stream = File.OpenRead(zipFile))
            using (var zipStream = new ZipInputStream(stream)) {
                ZipEntry entry;
                bool foundFile = false;
                while ((entry = zipStream.GetNextEntry()) != null) {
                    // This is a substring test, so "map.png" also matches "minimap.png". When
                    // several entries match, archive order decides which one is used.
                    if (entry.Name.ToLower().Contains(file.ToLower())) {
                        string[] splitName = entry.Name.Split('/');
                        // Only the last path segment is kept, so a/b/c.txt is written as
                        // outputDir/c.txt. Directory entries end in '/' and give an empty name,
                        // which the next check skips.
                        string name = Path.GetFileName(splitName[splitName.Length - 1]);

                        if (!String.IsNullOrWhiteSpace(name)) {
                            try {
                                // File.Create truncates any existing file of that name.
                                using (FileStream outputFile = File.Create(String.Format("{0}/{1}", outputDir, name))) {
                                    int size = 2048;
                                    byte[] data = new byte[2048];
                                    while (true) {
                                        // Copies the current entry in 2048-byte chunks. Read
                                        // returns 0 at the end of this entry, not at the end of
                                        // the archive.
                                        size = zipStream.Read(data, 0, data.Length);
                                        if (size > 0)
                                            outputFile.Write(data, 0, size);
                                        else
                                            break;
                                    }
                                }
                                foundFile = true;
                                // Stops after the first written entry, so later matches are
                                // ignored.
                                break;
                            }
                            catch (Exception ex) {
                                if (!suppressErrors) {
                                    progressMethods.taskbarError();
                                    progressMethods.showMessage("Cannot create extracted file\n\n" + ex, "Error", System.Drawing.SystemIcons.Error);
                                }
                                // Any exception from creating or writing the file ends the method.
                                // The message, if shown, includes the full exception text.
                                return false;
                            }
                        }
                    }
                }
                if (!foundFile) {
                    if (!suppressErrors) {
                        progressMethods.taskbarError();
                        progressMethods.showMessage(String.Format("Cannot find {0}/{1}", zipFile, file), "Error", System.Drawing.SystemIcons.Error);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same scan as extractFile, but keeps going and writes every entry whose path
        /// contains folder and whose bare name passes fileFilter. The value NO_FILE_FILTER turns
        /// the filter off. Because paths are flattened, files with the same name from different
        /// subfolders overwrite each other, and the last one in archive order remains.
        /// </summary>
        public static bool extractFolder(string zipFile, string folder, string outputDir, ProgressMethods progressMethods, string fileFilter = "NO_FILE_FILTER", bool suppressErrors = false) {
            using (var stream = File.OpenRead(zipFile))
            using (var zipStream = new ZipInputStream(stream)) {
                ZipEntry entry;
                bool foundFile = false;
                while ((entry = zipStream.GetNextEntry()) != null) {

                    if (entry.Name.ToLower().Contains(folder.ToLower())) {
                        string[] splitName = entry.Name.Split('/');
                        string name = Path.GetFileName(splitName[splitName.Length - 1]);

                        if (!String.IsNullOrWhiteSpace(name)) {
                            // Name and filter are both lowercased, so the match ignores case.
                            if (fileFilter == "NO_FILE_FILTER" || name.ToLower().Contains(fileFilter.ToLower())) {
                                try {
                                    using (FileStream outputFile = File.Create(String.Format("{0}/{1}", outputDir, name))) {

                                        int size = 2048;
                                        byte[] data = new byte[2048];
                                        while (true) {
                                            size = zipStream.Read(data, 0, data.Length);
                                            if (size > 0)
                                                outputFile.Write(data, 0, size);
                                            else
                                                break;
                                        }
                                    }

                                    // This is set for each written file, and one success is enough
                                    // for a true result. A write error still returns false, even
                                    // after earlier files were written.
                                    foundFile = true;
                                }
                                catch (Exception ex) {
                                    if (!suppressErrors) {
                                        progressMethods.taskbarError();
                                        progressMethods.showMessage("Cannot create extracted file\n\n" + ex, "Error", System.Drawing.SystemIcons.Error);
                                    }
                                    return false;
                                }
                            }
                        }
                    }
                }
                if (!foundFile) {
                    if (!suppressErrors) {
                        progressMethods.taskbarError();
                        progressMethods.showMessage(String.Format("Cannot find files in {0}/{1} with filter: {2}", zipFile, folder, fileFilter), "Error", System.Drawing.SystemIcons.Error);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Calls Directory.Delete recursively up to five times back to back, with no pause between
        /// tries. The loop ends as soon as the directory is gone, and the error is shown only after
        /// the fifth failure.
        /// </summary>
        public static void deleteDirectory(string directory, ProgressMethods progressMethods) {
            int tries = 0;
            while (Directory.Exists(directory) && (tries < 5)) {
                try {
                    Directory.Delete(directory, true);
                }
                catch (Exception) {
                    tries++;
                    if (tries == 5) {
                        progressMethods.taskbarError();
                        progressMethods.showMessage(String.Format("Error deleting {0}\n\nThis is probably because there is a file open in this directory.", directory), "Error", System.Drawing.SystemIcons.Error);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same five-attempt loop as deleteDirectory, for a single file.
        /// </summary>
        public static void deleteFile(string file, ProgressMethods progressMethods) {
            int tries = 0;

            while (File.Exists(file) && (tries < 5)) {
                try {
                    File.Delete(file);
                }
                catch (Exception) {
                    tries++;
                    if (tries == 5) {
                        progressMethods.taskbarError();
                        progressMethods.showMessage(String.Format("Error deleting {0}\n\nThis is probably because this file is in use.", file), "Error", System.Drawing.SystemIcons.Error);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// CreateDirectory succeeds when the folder already exists. Any exception is reported and
        /// swallowed, so the caller carries on either way.
        /// </summary>
        public static void createDirectory(string directory, ProgressMethods progressMethods) {
            try {
                Directory.CreateDirectory(directory);
            }
            catch (Exception) {
                progressMethods.taskbarError();
                progressMethods.showMessage("Error creating " + directory, "Error", System.Drawing.SystemIcons.Error);
            }
        }
    }
}

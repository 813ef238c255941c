// Stand-in for Xamarin.Essentials: sharing a file and picking one. A share copies the file into
// Share.Destino (or ESSENTIALS_SHARE_DIR) and records the copy; the picker returns the file the host
// put in FilePicker.Arquivo, or null as when the user gives up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static string Destino { get; set; } = Environment.GetEnvironmentVariable("ESSENTIALS_SHARE_DIR");

        /// <summary>
        /// Os arquivos entregues, onde ficaram (o original quando não há destino).
        /// </summary>
        public static List<string> Compartilhados { get; } = new List<string>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            var caminho = request.File.FullPath;
            if (!string.IsNullOrEmpty(Destino))
            {
                Directory.CreateDirectory(Destino);
                var copia = Path.Combine(Destino, Path.GetFileName(caminho));
                File.Copy(caminho, copia, true);
                caminho = copia;
            }
            lock (Compartilhados) Compartilhados.Add(caminho);
            return Task.CompletedTask;
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public static class FilePicker
    {
        public static string Arquivo { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null) =>
            Task.FromResult(string.IsNullOrEmpty(Arquivo) ? null : new FileResult(Arquivo));
    }
}

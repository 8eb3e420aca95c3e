/*
 * Passes a list of strings through a file: one constructor joins them with a separator and writes
 * them to a new randomly named temp file, the other wraps an existing file for reading. Read
 * splits the text back, ReadFirstItem returns only the first item and Delete removes the file.
 */
using System;
using System.IO;
using System.Text;

namespace ZENRERO.Pipeline.SharedLib
{
    public class TransferDataFileHandler
    {
        private const string Separator = "|||";
        private readonly FileInfo file;

        public string FilePath => file.FullName;

        public TransferDataFileHandler(string[] args)
        {
            file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

            var argsAsString = new StringBuilder();
            // The separator goes only between items: ["a","b"] writes a|||b, and an empty array
            // writes an empty file that reads back as one empty string.
            for (var index=0; index < args.Length; index++)
            {
                argsAsString.Append(args[index]);
                if (index < args.Length - 1)
                {
                    argsAsString.Append(Separator);
                }
            }
            File.WriteAllText(file.FullName, argsAsString.ToString());
        }

        public TransferDataFileHandler(FileInfo file)
        {
            this.file = file;
        }

        public string ReadFirstItem()
        {
            var allTransferData = File.ReadAllText(file.FullName);
            return allTransferData.Split(new[] { Separator }, StringSplitOptions.None)[0];
        }

        public string[] Read()
        {
            var allTransferData = File.ReadAllText(file.FullName);
            return allTransferData.Split(new[] { Separator }, StringSplitOptions.None);
        }

        public void Delete()
        {
            try
            {
                file.Delete();
            }
            catch (Exception)
            {
                // not a fatal error
            }
        }
    }
}

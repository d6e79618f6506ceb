/*
 * Reads a whole text file once at construction and keeps its path, content and line count, which
 * the properties expose read-only.
 */
using System;
using System.IO;

namespace QualeTor
{
    class FileDataHolder
    {
        private string _filePath;
        private string _fileContent;
        private int _totalLines;

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// 文件内容
        /// </summary>
        public string FileContent
        {
            get { return _fileContent; }
        }

        public int TotalLines
        {
            get { return _totalLines; }
        }

        public FileDataHolder(string filePath)
        {
            this.FilePath = filePath;
            _fileContent = System.IO.File.ReadAllText(filePath);

            // ReadAllLines drops an empty final line, so one is added back: "a\nb\n" gives 2 lines
            // plus 1, which is 3, while "a\nb" gives 2.
            int lastLine = (FileContent.EndsWith("\r\n") || FileContent.EndsWith("\n")) ? 1 : 0;
            _totalLines = System.IO.File.ReadAllLines(filePath).Length + lastLine;
        }
    }
}

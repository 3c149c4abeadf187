/*
 * A data item that holds a source path, a target path and a list of file names, with each string
 * empty and the list empty on construction rather than null.
 */
using System.Collections.Generic;
using RENVEBEX.Base;
namespace RENVEBEX.Model
{
    public class FileSetItemModel : BaseItemModel
    {
        public string SourcePath { get; set; }
        public string TargetPath { get; set; }
        public List<string> FileList { get; set; }

        public FileSetItemModel()
        {
            this.FileList = new List<string>();
            this.SourcePath = string.Empty;
            this.TargetPath = string.Empty;
            this.ID = string.Empty;
            this.ParentID = string.Empty;
        }
    }
}

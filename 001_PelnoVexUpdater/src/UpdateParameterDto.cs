/*
 * One entry in the update list: the file name, its FTP folder and its local target folder.
 */
namespace PelnoVex.Updater
{
    public class UpdateParameterDto
    {
        public string FileName { get; set; }

        public string FtpPath { get; set; }

        public string LocalPath { get; set; }
    }
}

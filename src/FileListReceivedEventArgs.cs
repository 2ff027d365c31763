/*
 * Carries one batch of FTP listing items raised by FtpCmd; IsEnd marks the final, empty batch sent
 * after all requested paths were listed.
 */
using FluentFTP;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lib.Transfer
{
    public class FileListReceivedEventArgs : EventArgs
    {
        public ReadOnlyCollection<FtpListItem> Items { get; }
        public bool IsEnd { get; }
        public FileListReceivedEventArgs(IList<FtpListItem> items, bool isEnd)
        {
            Items = new ReadOnlyCollection<FtpListItem>(items);
            IsEnd = isEnd;
        }
    }
}

/*
 * Carries the payloads of the monitor's two change events: the one application whose default
 * settings changed, or the list of watched files whose contents changed in a single check.
 */
using System;
using System.Collections.Generic;
using AntiHackServices.Models;

namespace AntiHackServices
{
    public class AssociationChangeEventArgs : EventArgs
    {
        public AssociationChangeEventArgs(Application changedApplication)
        {
            ChangedApplication = changedApplication;
        }

        public Application ChangedApplication { get; }
    }

    public class MonitorFileChangeEventArgs : EventArgs
    {
        public MonitorFileChangeEventArgs(List<MonitorFile> changedFileList)
        {
            ChangedFileList = changedFileList;
        }

        public List<MonitorFile> ChangedFileList { get; }
    }
}

/*
 * Gathers helpers of the data viewer: a license status line, saving a node's bytes or a byte range
 * to a file chosen in a save dialog, and a text view of a value or value array. Both save methods
 * report problems through the BinEventHandler passed in and return false. They return true only
 * after the bytes are written. They share the setting SaveFileIdentity, whose number goes into the
 * suggested file name and grows by one after each successful save.
 */
using Gartalia.DataViewer.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Gartalia.BinaryDOM;
using Gartalia.DOMUtils;

namespace Gartalia.DataViewer
{
    /// <summary>
    /// Utility routines
    /// </summary>
    public static class ViewerUtil
    {
        /// <summary>
        /// Execution path
        /// </summary>
        public static string ExePath => Application.StartupPath;

        /// <summary>
        /// Help files path
        /// </summary>
        public static string HelpPath => Path.Combine(ExePath, "help");

        /// <summary>
        /// License information text
        /// </summary>
        public static string LicenseInfo
        {
            get
            {
                // Unchecked matches no case, so the text stays empty for that status.
                LicenseStatus status = Licenser.Status;
                string licenseInfo = "";
                switch (status)
                {
                    case LicenseStatus.Error:
                        licenseInfo = "Registration error. Please re-register";
                        break;
                    case LicenseStatus.Expired:
                        licenseInfo = "Expired";
                        break;
                    case LicenseStatus.Registered:
                        licenseInfo = "Registered";
                        LicenseInformation? licInfo = Licenser.LicenseInfo;
                        // Without license details, a registered copy shows only 'Registered'. With
                        // them, the user name and the LicenseType name follow, as in ' to <user>.
                        // License Type: Business'.
                        if(licInfo != null)
                        {
                            licenseInfo += " to " + licInfo.Value.UserName;
                            licenseInfo += ". License Type: " + licInfo.Value.License;
                        }
                        break;
                    case LicenseStatus.Unregistered:
                        licenseInfo = "Unregistered";
                        break;
                }
                return licenseInfo;
            }
        }

        /// <summary>
        /// Saves binary content, associated with BinNode, to file, chosen via SaveFileDialog, asking user for explicitly confirmation
        /// </summary>
        /// <param name="a_node">Bin Node</param>
        /// <param name="handler">Exception event handler</param>
        public static bool SaveNodeToFile(BinNode a_node, BinEventHandler handler)
        {
            // A null node is reported with the node itself (null) as sender. The handler is called
            // without a check here and below, so callers must pass one.
            if (a_node == null) 
            {
                handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot save selection to file for this node. Node is null"), SeverityType.Error));
                return false;
            }

            // The storage returned by InnerBin is disposed when this block ends, on every return
            // path.
            using (BinStorage storage = a_node.InnerBin)
            {
                // An empty node is reported as an error, and no file is created.
                if (storage.Count == 0)
                {
                    handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot save selection to file for this node. Size of the binary content associated with this node is 0."), SeverityType.Error));
                    return false;
                }

                // The counter is read before the dialog and written back only after a successful
                // write, so a cancelled or failed save suggests the same name next time. For
                // example, id 7 suggests fragment7.bin and then becomes 8.
                long id = Settings.Default.SaveFileIdentity;
                using (SaveFileDialog save = new SaveFileDialog()
                {
                    Title = $"Save {storage.Count} selected bytes to file",
                    FileName = "fragment" + id + ".bin",
                })
                {
                    // Cancelling the dialog returns false without calling the handler.
                    if (save.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // Errors from creating or writing the file, and from saving settings,
                            // reach the catch below and are reported with their message.
                            using (FileStream outStream = File.Create(save.FileName))
                            {
                                if (outStream == null)
                                {
                                    handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot open file " + save.FileName + " for writing"), SeverityType.Error));
                                    return false;
                                }
                                // Writes the whole storage, unlike the range overload used in
                                // SaveDataToFile.
                                storage.WriteTo(outStream);
                                Settings.Default.SaveFileIdentity = id + 1;
                                Settings.Default.Save();
                            }
                        }
                        catch (Exception e2)
                        {
                            handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot save selection to file: " + e2.Message), SeverityType.Error));
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // Reached only when the dialog was confirmed and the write and settings save went
            // through.
            return true;
        }

        /// <summary>
        /// Saves selection in binary content, associated with BinNode, to file, chosen via SaveFileDialog, asking user for explicitly confirmation
        /// </summary>
        /// <param name="a_node">Bin Node</param>
        /// <param name="storage">Binary storage</param>
        /// <param name="handler">Exception event handler</param>
        /// <param name="SelectionStart">Selection start</param>
        /// <param name="SelectionLength">Selection length</param>
        public static bool SaveDataToFile(BinNode a_node, BinStorage storage, long SelectionStart, long SelectionLength, BinEventHandler handler)
        {
            // This method takes the storage from the caller and does not dispose it.
            if (storage == null)
            {
                handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot save selection to file. Root Node Binary Storage is empty"), SeverityType.Error));
                return false;
            }

            // The selection must end within the storage. With Count 100 and start 90, a length of
            // 10 passes because 100 is not less than 100, while a length of 11 is rejected.
            if (storage.Count < SelectionStart + SelectionLength)
            {
                handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot save selection to file for this node. Size of the binary content associated with root node is too small."), SeverityType.Error));
                return false;
            }


            long id = Settings.Default.SaveFileIdentity;

            using (SaveFileDialog save = new SaveFileDialog()
            {
                Title = $"Save {SelectionLength} selected bytes to file",
                FileName = "fragment" + id + ".bin",
            })
            {
                if (save.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        using (FileStream outStream = File.Create(save.FileName))
                        {
                            if (outStream == null)
                            {
                                handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot open file " + save.FileName + " for writing"), SeverityType.Error));
                                return false;
                            }
                            // Only SelectionLength bytes, starting at SelectionStart, are written.
                            storage.WriteTo(outStream, SelectionStart, SelectionLength);
                            // The file is closed before the identity moves on and the settings are
                            // saved.
                            outStream.Close();
                            Settings.Default.SaveFileIdentity = id + 1;
                            Settings.Default.Save();
                        }
                    }
                    catch (Exception e2)
                    {
                        handler.Invoke(a_node, new BinEventArgs(new BinException(a_node, "Cannot save selection to file: " + e2.Message), SeverityType.Error));
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns view for Node. For Value Nodes returns its value, for Value Array nodes - its values up to the configured maximum, one per line
        /// </summary>
        /// <param name="a_node">Bin Node</param>
        /// <param name="showAll">Show all values flag</param>
        public static List<string> GetNativeView(BinNode a_node, bool showAll)
        {
            List<string> retval = new List<string>();
            // a_node must not be null, and its NodeType picks the view.
            switch (a_node.NodeType)
            {
                case BinNodeType.VALUE:
                    // The cast to string formats a value of any type.
                    retval.Add((string)((BinValue)a_node).Value);
                    break;
                case BinNodeType.VALUEARRAY:
                    BinValueArray bva = (BinValueArray)a_node;
                    long counter = bva.Count;
                    long maxArraySize = Settings.Default.MaxViewableArraySize;
                    // With showAll false, the count is capped at MaxViewableArraySize. For
                    // example, 5000 elements and a limit of 1000 give lines [00000] to [00999].
                    long size = (counter > maxArraySize && !showAll) ? maxArraySize : counter; 
                    for (long x = 0; x < size ; x++)
                    {
                        // Indexes are padded to five digits, so 7 shows as [00007]. From 100000
                        // on, they are simply longer.
                        retval.Add("[" + x.ToString("00000") + "] " + (string)bva.GetValue(x));
                    }
                    // Only a capped list gets this extra line. The list then holds size + 1
                    // entries, and the last one is not a value.
                    if (counter > size)
                    {
                        retval.Add("Click here to view all " + counter + " elements");
                    }
                    break;
                // STRUCT, DOCUMENT, CALCVALUE and COLLECTION nodes end up here.
                default:
                    retval.Add("Not available for this node");
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Log of errors
        /// </summary>
        public static ErrorLog ErrorLog { get; } = new ErrorLog(); 
    }
}

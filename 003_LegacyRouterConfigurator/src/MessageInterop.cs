using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>With a view Class to operate memory</summary>
internal sealed class MessageInterop
{
    // To recieve the body string of message in window procedure
    // Be used to Unmanaged WindowsAPI SendMessage.
    [DllImport("User32", EntryPoint = "SendMessage")]
    private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

    // The declaration of types in same class as above API and function of getting string of message body
    private struct CopyDataStruct
    {
        public IntPtr DataId;
        public int DataLength;
        public IntPtr DataPointer;
    }
    /// <summary>
    /// The pointer must address a copy-data record; an empty payload or an unexpected layout gives
    /// an empty string.
    /// </summary>
    public static string ReadPayload(IntPtr lparam)
    {
        string result = string.Empty;

        CopyDataStruct copyData;
        copyData = new CopyDataStruct();

        copyData = (CopyDataStruct)Marshal.PtrToStructure(lparam, typeof(CopyDataStruct));

        if (copyData.DataLength > 0)
        {
            // Read the serialized string of the message body
            byte[] buff = new byte[copyData.DataLength];
            // Bytes are copied out of the sender's memory first, because that memory is valid only
            // while the message is being handled.
            Marshal.Copy(copyData.DataPointer, buff, 0, copyData.DataLength);
            using (MemoryStream stream = new MemoryStream(buff))
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
            {
                // Header record, then a string record with its object id and length-prefixed text
                if (buff.Length > 22 && reader.ReadByte() == 0)
                {
                    // Sixteen header bytes are skipped unread.
                    reader.ReadBytes(16);
                    if (reader.ReadByte() == 6)
                    {
                        // The object id is read and thrown away; only the length-prefixed UTF-8
                        // text is kept.
                        reader.ReadInt32();
                        result = reader.ReadString();
                    }
                }
            }
        }

        return result;
    }
}

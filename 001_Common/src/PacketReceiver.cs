/*
 * Frames packets over a connection handled by ReceiverBase. On send, a packet larger than
 * DataMaxSizeBytes is cut into numbered pieces that share its ids and message type. On receive,
 * encrypted traffic is first split into frames by a 2-byte length prefix and decrypted.
 * TransformedUnmodifiedData then collects a fixed-length header, checks its signature and size,
 * and fills the body. Each finished packet goes to DispatchPacket. OnPacketReceived joins
 * multi-piece packets and raises PacketReceived. The partial-state fields persist between reads,
 * so one packet or frame may span any number of receive calls.
 */
using System;
using Serilog;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
#pragma warning disable CA2211, CS0109
internal sealed class PacketReceiver : ReceiverBase, IPacketSender, IConnection, IDisposable
{
    #region DATA

    /// <summary>
    /// Counts header plus body bytes collected so far for the packet in progress.
    /// </summary>
    int unfinished_mdata_received_size;
    /// <summary>
    /// The multi-piece packet being joined. Only one can be in progress at a time.
    /// </summary>
    Packet UnfinishedDataPacket;
    /// <summary>
    /// Counts the 2-byte length prefix plus the ciphertext bytes collected for the current
    /// encrypted frame.
    /// </summary>
    int head_received_size;
    ushort head_size;
    byte[] unfinished_mdata_binary = new byte[PacketConstants.HeaderLength];
    Packet unfinished_mdata = new Packet();
    /// <summary>
    /// Holds one encrypted frame: the 2-byte prefix followed by the ciphertext.
    /// </summary>
    readonly byte[] head_size_buffer = new byte[PacketConstants.MaxPacketSize + 2 + 12 + 16];

    public PacketReceiver(IConnection connection) : base(connection)
    {
    }

    public event PacketHandler PacketReceived;

    public bool Send(byte[] link_idBinary, byte[] pt_idBinary, MessageTypes messageType, object data, WaitOptions waitOptions = default)
    {
        byte[] tdBinary = data as byte[];
        if (tdBinary == null)
        {
            // Message types at or above 195 go through MessageSerializer, which gets a flag for
            // waiting on a reply. All other types use PacketConstants.
            if ((int)messageType >= 195)
                tdBinary = MessageSerializer.Serialize(data, waitOptions == WaitOptions.WaitForReply);
            else
                tdBinary = PacketConstants.SerializeToBinary(data);
        }
        Packet packet = new Packet(link_idBinary, pt_idBinary, messageType, tdBinary);
        return Send(packet);
    }

    public bool Send(Packet packet)
    {
        if (!IsReadyForSending())
            return false;

        if (packet.Header.Size > PacketConstants.DataMaxSizeBytes)
        {
            // With a limit of 1000 bytes and a size of 2500, piece_count is 3. The pieces carry
            // 1000, 1000 and the remaining 500 bytes, numbered 1 to 3 of 3.
            int piece_count = (int)System.Math.Ceiling((double)packet.Header.Size / (double)PacketConstants.DataMaxSizeBytes);
            int n = 0;
            for (int i = 0; i < piece_count; i++)
            {
                Packet piece = new Packet();
                piece.Header.pt_id = packet.Header.pt_id;
                piece.Header.LinkId = packet.Header.LinkId;
                piece.Header.MessageType = packet.Header.MessageType;
                piece.Header.CurrentPacketNum = i + 1;
                piece.Header.TotalPacketCount = piece_count;
                piece.Header.Size = piece.Header.CurrentPacketNum < piece_count ? PacketConstants.DataMaxSizeBytes : packet.Header.Size - n;
                piece.Data = new byte[piece.Header.Size];
                System.Buffer.BlockCopy(packet.Data, n, piece.Data, 0, piece.Header.Size);
                n += piece.Header.Size;
                byte[] m = PacketConstants.GetBytes(piece);
                Send(m, 0, m.Length);
            }
        }
        else
        {
            // A packet that is not split defaults to piece 1 of 1, so the receiver delivers it
            // without joining.
            if (packet.Header.CurrentPacketNum == 0)
                packet.Header.CurrentPacketNum = 1;
            if (packet.Header.TotalPacketCount == 0)
                packet.Header.TotalPacketCount = 1;
            byte[] m = PacketConstants.GetBytes(packet);
            Send(m, 0, m.Length);
        }
        // False comes only from the readiness check; the results of the byte-level sends are not
        // inspected.
        return true;
    }

    protected override void ResetState()
    {
        unfinished_mdata_received_size = 0;
        unfinished_mdata_binary = new byte[PacketConstants.HeaderLength];
    }

    protected override void OnBytesReceived(byte[] buffer, int offset, int size)
    {
        int rec_size = 0;
        if (IsEncrypted())
        {
            // A chunk may hold several frames or only part of one; the loop consumes it byte range
            // by byte range.
            while (rec_size < size)
            {
                if (head_received_size < 2)
                {
                    int diff = System.Math.Min(2 - head_received_size, size - rec_size);
                    System.Buffer.BlockCopy(buffer, offset + rec_size, head_size_buffer, head_received_size, diff);
                    head_received_size += diff;
                    rec_size += diff;
                    if (head_received_size == 2)
                        head_size = System.BitConverter.ToUInt16(head_size_buffer, 0);
                }
                if (head_received_size < head_size + 2)
                {
                    int diff = System.Math.Min(head_size - (head_received_size - 2), size - rec_size);
                    if (diff > 0)
                    {
                        System.Buffer.BlockCopy(buffer, offset + rec_size, head_size_buffer, head_received_size, diff);
                        head_received_size += diff;
                        rec_size += diff;
                    }
                }
                // A prefix of 300 completes the frame when the count reaches 302. Then 300 bytes
                // from offset 2 are decrypted and parsed as plain packet bytes.
                if (head_received_size == head_size + 2)
                {
                    byte[] data = Cipher.Decrypt(head_size_buffer, 2, head_size);
                    TransformedUnmodifiedData(data, 0, data.Length);
                    // Resetting the count makes the next byte start a new length prefix.
                    head_received_size = 0;
                }
            }
            return;
        }
        TransformedUnmodifiedData(buffer, offset, size);
    }

    void TransformedUnmodifiedData(byte[] fixed_head_buffer, int offset, int size)
    {
        int receivedSize = 0;
        while (receivedSize < size)
        {
            if (unfinished_mdata_received_size < PacketConstants.HeaderLength)
            {
                int diff = System.Math.Min(PacketConstants.HeaderLength - unfinished_mdata_received_size, size - receivedSize);
                System.Buffer.BlockCopy(fixed_head_buffer, offset + receivedSize, unfinished_mdata_binary, unfinished_mdata_received_size, diff);
                unfinished_mdata_received_size += diff;
                receivedSize += diff;
                if (unfinished_mdata_received_size == PacketConstants.HeaderLength)
                {
                    unfinished_mdata.Header = PacketConstants.GetHeader(unfinished_mdata_binary);
                    // A wrong signature means the stream is out of step, so the connection loop is
                    // ended instead of resyncing.
                    if (unfinished_mdata.Header.sign!=636490665)
                    {
                        Log.Logger.Error(string.Format("Corrupted message received! Terminate this peer." + Environment.NewLine + "sign={0}, m.sign={1}", 636490665, unfinished_mdata.Header.sign));
                        TerminateLoop();
                        break;
                    }
                    if (unfinished_mdata.Header.Size>0)
                    { 
                        // This is the same limit the sender uses for pieces, so a larger size can
                        // only come from a corrupt header.
                        if (unfinished_mdata.Header.Size>PacketConstants.DataMaxSizeBytes)
                        {
                            Log.Logger.Error("Received message size is out of maximum number of bytes! Terminate this peer." + this.ToString());
                            TerminateLoop();
                            break;
                        }
                        unfinished_mdata.Data = new byte[unfinished_mdata.Header.Size];
                    }
                    else
                        unfinished_mdata.Data = null;
                }
            }
            if ( unfinished_mdata.Header.Size > 0 && unfinished_mdata_received_size >= PacketConstants.HeaderLength && unfinished_mdata_received_size < unfinished_mdata.Header.Size + PacketConstants.HeaderLength)
            {
                // Copies only what this chunk holds of the remaining body. The offset into Data is
                // the number of body bytes already stored.
                int diff = System.Math.Min(unfinished_mdata.Header.Size - (unfinished_mdata_received_size - PacketConstants.HeaderLength), size - receivedSize);
                if (diff > 0)
                {
                    System.Buffer.BlockCopy(fixed_head_buffer, offset + receivedSize, unfinished_mdata.Data, (unfinished_mdata_received_size - PacketConstants.HeaderLength), diff);
                    unfinished_mdata_received_size += diff;
                    receivedSize += diff;
                }
            }
            if (unfinished_mdata_received_size == unfinished_mdata.Header.Size + PacketConstants.HeaderLength)
            {
                DispatchPacket(unfinished_mdata);
                // A fresh Packet is used so the dispatched instance is not overwritten by the next
                // header.
                unfinished_mdata = new Packet();
                unfinished_mdata_received_size = 0;
                // When bytes remain in this chunk and ContinuousReceive is not set, the current
                // wait is cancelled. The loop still parses the remaining bytes.
                if (receivedSize != size && (GetWaitFlags() & ReceiveFlags.ContinuousReceive) != ReceiveFlags.ContinuousReceive)
                    CancelWait();
            }
        }
    }

    protected override void OnPacketReceived(object _data)
    {
        Packet m= (Packet)_data;
        if (m.Header.TotalPacketCount > 1)
        {
            // For 3 pieces of 1000, 1000 and 500 bytes, piece 1 is copied here. Pieces 2 and 3
            // grow Data to 2000 and then 2500. On piece 3 the header is reset to 1 of 1 with size
            // 2500 and delivered.
            if(m.Header.CurrentPacketNum==1)//firstly assembled packet
            {
                UnfinishedDataPacket = new Packet(m);
                return;
            }
            // A later piece that arrives with no first piece stored is dropped.
            if (UnfinishedDataPacket != null)
            {
                byte[] n = new byte[UnfinishedDataPacket.Data.Length + m.Header.Size];
                System.Buffer.BlockCopy(UnfinishedDataPacket.Data, 0, n, 0, UnfinishedDataPacket.Data.Length);
                System.Buffer.BlockCopy(m.Data, 0, n, UnfinishedDataPacket.Data.Length, m.Header.Size);
                UnfinishedDataPacket.Data = n;
                if (m.Header.CurrentPacketNum==m.Header.TotalPacketCount)
                {
                    UnfinishedDataPacket.Header.CurrentPacketNum = 1;
                    UnfinishedDataPacket.Header.TotalPacketCount = 1;
                    UnfinishedDataPacket.Header.Size = UnfinishedDataPacket.Data.Length;
                    FinishUnassembledPacket(UnfinishedDataPacket);
                }
                return;
            }
        }
        else
            FinishUnassembledPacket((Packet)_data);
    }

    void FinishUnassembledPacket(Packet m)
    {
        try
        {
            // Copying the delegate first keeps a concurrent unsubscribe from causing a null call.
            // A handler exception is logged by its message and not passed on.
            PacketHandler e = PacketReceived;
            e?.Invoke(this, new PacketEventArgs { Packet = m });
        }
        catch(Exception exc)
        {
            Log.Logger.Error(exc.Message);
        }
    }

    #endregion DATA
}
#pragma warning restore CA2211, CS0109

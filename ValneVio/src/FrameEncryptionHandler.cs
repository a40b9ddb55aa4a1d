/*
 * Sends frames over an LED connection after a random key exchange. SendChaChaKey2 draws a fresh
 * key, nonce and counter, sends them and enters wait state 7, and HandleCommand checks the reply
 * before finishing the handshake. Data from QueueRawData or QueueConvertedData is held as one
 * pending buffer. TrySendPending, called from OnTick, from queueing and from acknowledgements,
 * passes that buffer to SendFrame, which compresses, checksums, wraps, encrypts and sends it as a
 * type 8 command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using ValneVio.Cryptography;
using ValneVio.LEDNET3;
using static ValneVio.LEDNET3.LEC3FrameStructs;
using ValneVio.Performance;
using ValneVio.SystemUtils;

internal sealed class FrameEncryptionHandler : EncryptionProtocol
{
	/// <summary>
	/// Initial cipher block counter; it is set only in SendChaChaKey2, and both EncryptFrame and
	/// EncryptPayload start their cipher from it.
	/// </summary>
	private uint counter;

	private long lastSendMs;

	private byte[] pendingData;

	private int framesSent;

	private byte[] key = new byte[32];

	private byte[] nonce = new byte[12];

	/// <summary>
	/// -1 can never equal a byte id, so the first acknowledgement is always treated as new.
	/// </summary>
	private int lastAckId = -1;

	/// <summary>
	/// Starts true, so the first pending frame bypasses the send throttle in TrySendPending.
	/// </summary>
	private bool forceSend = true;

	private LEC3StaticCmd command = new LEC3StaticCmd();

	private MiniLZO2 compressor = new MiniLZO2();

	private DALDARELCompleteFrame completeFrame = new DALDARELCompleteFrame();

	private ByteArray encrypted = new ByteArray();

	public FrameEncryptionHandler()
	{
	}

	public bool CanHandleFrame(LedConnection connection)
	{
		return false;
	}

	public bool SendChaChaKey2(LedConnection connection)
	{
		using (RandomNumberGenerator random = RandomNumberGenerator.Create())
		{
			random.GetBytes(nonce);
			random.GetBytes(key);
			byte[] counterBytes = new byte[4];
			random.GetBytes(counterBytes);
			// Masking with 0x7FFFFFFF clears the top bit, keeping the counter in 0 to 2^31-1.
			counter = BitConverter.ToUInt32(counterBytes, 0) & 0x7FFFFFFFu;
		}
		connection.GetKey().SendChaChaKey(connection.GetSocket(), key, nonce, counter);
		// Wait state 7 is the state HandleCommand tests for when it recognises the type 7 key
		// reply.
		connection.BeginWait(7u, 2000L);
		return true;
	}

	public void OnTick(LedConnection connection)
	{
		TrySendPending(connection);
	}

	public bool HandleCommand(LedConnection connection, LEC3Command cmd, byte[] data, int length)
	{
		if (connection.GetState() == 7 && cmd.CmdType == 7)
		{
			// The reply must be exactly two bytes with a zero first byte; otherwise an exception
			// is thrown and Finish is not called.
			if (cmd.CmdData.Length != 2)
			{
				throw new Exception(StringTable.aft(614192039));
			}
			if (cmd.CmdData[0] != 0)
			{
				throw new Exception(StringTable.aft(614192064) + cmd.CmdData[0]);
			}
			Trace.WriteLine(StringTable.aft(614191479) + connection.GetId());
			connection.Finish();
			return true;
		}
		if (cmd.CmdType == 8)
		{
			// Only the first byte is read as the id, and a repeated id returns early so a
			// duplicated acknowledgement does not cause an extra send.
			byte ackId = cmd.CmdData[0];
			if (lastAckId == ackId)
			{
				return true;
			}
			lastAckId = ackId;
			forceSend = true;
			TrySendPending(connection);
			return true;
		}
		return false;
	}

	public bool HandleCommandBatch(LedConnection connection, List<LEC3Command> commands)
	{
		return false;
	}

	public bool QueueRawData(LedConnection connection, byte[] data)
	{
		// Overwrites any buffer not yet sent, so only the newest data goes out.
		pendingData = data;
		TrySendPending(connection);
		return true;
	}

	public bool QueueConvertedData(LedConnection connection, byte[] data)
	{
		ByteArray byteArray = ByteArrayUtils.crk(data);
		return QueueRawData(connection, byteArray.ToArray());
	}

	public bool AcceptData(LedConnection connection, byte[] data)
	{
		return true;
	}

	public bool EncryptPayload(byte[] input, out byte[] output)
	{
		// Builds a new cipher from the same key, nonce and counter that EncryptFrame uses.
		ChaCha20Cipher chaCha20Cipher = new ChaCha20Cipher(key, nonce, counter);
		output = new byte[input.Length];
		chaCha20Cipher.EncryptBytes(output, input, output.Length);
		return true;
	}

	public void OnReset()
	{
	}

	private void TrySendPending(LedConnection connection)
	{
		if (!forceSend)
		{
			// The first two frames need 30 ms since the last send and later ones 100 ms. For
			// example, with lastSendMs 1000 and framesSent 3, a call at 1050 returns and a call at
			// 1100 sends.
			if (framesSent < 2)
			{
				if (MiscSystemUtils.CurrentTimeMs < lastSendMs + 30)
				{
					return;
				}
			}
			else if (MiscSystemUtils.CurrentTimeMs < lastSendMs + 100)
			{
				return;
			}
		}
		if (pendingData != null)
		{
			SendFrame(connection, pendingData);
			// Clearing both fields means the next frame must wait for the interval or for a new
			// acknowledgement.
			pendingData = null;
			forceSend = false;
		}
	}

	private bool SendFrame(LedConnection connection, byte[] data)
	{
		ByteArray compressed = compressor.Compress(data);
		// The checksum and original length come from the uncompressed data, and the compressed
		// length describes the stored payload.
		completeFrame.SetFrameData(LEC3Utils.CountChecksum(data, (uint)data.Length), (uint)compressed.UsedLength, (uint)data.Length, compressed);
		EncryptFrame(completeFrame.CompleteFrame);
		framesSent++;
		lastSendMs = MiscSystemUtils.CurrentTimeMs;
		// Wraps the encrypted bytes as command type 8.
		command.InitAndCopyDataFrom(8u, encrypted);
		return connection.GetSocket().Send(command.Data.Array, command.Data.UsedLength);
	}

	private void EncryptFrame(ByteArray frame)
	{
		ChaCha20Cipher chaCha20Cipher = new ChaCha20Cipher(key, nonce, counter);
		// The output buffer is reused across frames and grows only when too small, so UsedLength,
		// not the array size, marks the valid bytes.
		if (encrypted.MaxLength < frame.UsedLength)
		{
			encrypted.IncreaseMaxSize(frame.UsedLength);
		}
		encrypted.Clear();
		chaCha20Cipher.EncryptBytes(encrypted.Array, frame.Array, frame.UsedLength);
		encrypted.UsedLength = frame.UsedLength;
	}
}

using System;

/// <summary>
/// Generic interface for checksums.
/// </summary>
public interface CrcInterface
{
	/// <summary>
	/// Gets the checksum value.
	/// </summary>
	/// <returns>Returns the CRC checksum value.</returns>
	long Value { get; }

	/// <summary>
	/// Reset the checksum to its initial value.
	/// </summary>
	void Reset();

	/// <summary>
	/// Update the checksum value as a byte.
	/// </summary>
	/// <param name="bval">A Byte value.  Note due to backwards compatibility an int is accepted.  Only the lowest byte is used.</param>
	void Crc(int bval);

	/// <summary>
	/// Update the checksum value from a data buffer.
	/// </summary>
	/// <param name="buffer">A data buffer to gather checksum data from.</param>
	void Crc(byte[] buffer);

	/// <summary>
	/// Update the checksum from a portion of a data buffer.
	/// </summary>
	/// <param name="buf">A data buffer to gather checksum data from.</param>
	/// <param name="off">Offset to first byte of data.</param>
	/// <param name="len">Amount of data to use to calculate checksum.</param>
	void Crc(byte[] buf, int off, int len);
}

/*
 * Reads a transport-stream capture into service records. ExtractSections walks 188-byte packets
 * and reassembles sections of one table id from one PID, with one SectionBuilder per PID.
 * ParseServices merges the program association sections and both service description tables into
 * one dictionary keyed by program number, then returns the records sorted by that number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Resources;

namespace Streaming;

public static class ServiceTableReader
{
	/// <summary>
	/// Gathers payload bytes for one PID; _expected holds the full section size once three header
	/// bytes are known, or -1 before that.
	/// </summary>
	private sealed class SectionBuilder
	{
		private readonly MemoryStream _ms = new MemoryStream();

		private int _expected = -1;

		public void Reset()
		{
			_ms.SetLength(0L);
			_expected = -1;
		}

		public void Add(byte[] data, int offset, int count)
		{
			_ms.Write(data, offset, count);
			if (_expected < 0 && _ms.Length >= 3)
			{
				byte[] buffer = _ms.ToArray();
				// Size is the 3 header bytes plus the 12-bit length, so header bytes F0 25 give 3
				// + 37 = 40.
				_expected = 3 + (((buffer[1] & 0xF) << 8) | buffer[2]);
			}
		}

		public bool TryTakeSection(int tableId, out byte[] section)
		{
			section = null;
			if (_expected < 0 || _ms.Length < _expected)
			{
				return false;
			}
			byte[] buffer = _ms.ToArray();
			// A section of another table id discards the whole buffer, including any bytes queued
			// after it.
			if (buffer[0] != tableId)
			{
				Reset();
				return false;
			}
			section = new byte[_expected];
			Buffer.BlockCopy(buffer, 0, section, 0, _expected);
			_ms.SetLength(0L);
			// Leftover bytes are kept and sized at once, so the caller's loop can take several
			// sections from one packet.
			if (buffer.Length > _expected)
			{
				_ms.Write(buffer, _expected, buffer.Length - _expected);
			}
			_expected = -1;
			if (_ms.Length >= 3)
			{
				byte[] rest = _ms.ToArray();
				_expected = 3 + (((rest[1] & 0xF) << 8) | rest[2]);
			}
			return true;
		}
	}

	public static List<ServiceRecord> LoadServicesFromFile(string path)
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			return new List<ServiceRecord>();
		}
		return ParseServices(File.ReadAllBytes(path));
	}

	public static List<ServiceRecord> ParseServices(byte[] data)
	{
		Dictionary<int, ServiceRecord> services = new Dictionary<int, ServiceRecord>();
		foreach (byte[] patSection in ExtractSections(data, 0, 0))
		{
			ParsePatSection(patSection, services);
		}
		// SDT actual is read before SDT other, so a non-empty name or a non-zero type from the
		// latter overwrites the former for the same service id.
		foreach (byte[] sdtActual in ExtractSections(data, 17, 66))
		{
			ParseSdtSection(sdtActual, services);
		}
		foreach (byte[] sdtOther in ExtractSections(data, 17, 70))
		{
			ParseSdtSection(sdtOther, services);
		}
		List<ServiceRecord> result = new List<ServiceRecord>(services.Values);
		result.Sort((ServiceRecord x, ServiceRecord y) => x.ProgramNumber.CompareTo(y.ProgramNumber));
		return result;
	}

	public static List<byte[]> ExtractSections(byte[] data, int pid, int tableId)
	{
		List<byte[]> sections = new List<byte[]>();
		Dictionary<int, SectionBuilder> builders = new Dictionary<int, SectionBuilder>();
		int i = 0;
		// Skips to the first sync byte 71 (0x47); inside the loop a byte that is not a sync byte
		// advances one position to regain alignment.
		while (i < data.Length && data[i] != 71)
		{
			i++;
		}
		while (i + 188 <= data.Length)
		{
			if (data[i] != 71)
			{
				i++;
				continue;
			}
			int packetPid = ((data[i + 1] & 0x1F) << 8) | data[i + 2];
			bool payloadStart = (data[i + 1] & 0x40) != 0;
			// Bit value 2 flags an adaptation field and bit value 1 a payload; packets with no
			// payload, or whose adaptation field fills the packet, are skipped.
			int adaptationControl = (data[i + 3] >> 4) & 3;
			int offset = 4;
			if ((adaptationControl & 2) != 0)
			{
				int adaptationLength = data[i + offset];
				offset += 1 + adaptationLength;
			}
			if ((adaptationControl & 1) == 0 || offset >= 188)
			{
				i += 188;
				continue;
			}
			if (packetPid != pid)
			{
				i += 188;
				continue;
			}
			int payloadLength = 188 - offset;
			// On a payload-start packet the first payload byte is the pointer field, giving how
			// many bytes come before the new section.
			if (payloadStart)
			{
				int pointerField = data[i + offset];
				// the bytes before the pointer's target are the tail of the section in progress
				if (pointerField > 0 && offset + 1 + pointerField <= 188 && builders.TryGetValue(packetPid, out var previous))
				{
					previous.Add(data, i + offset + 1, pointerField);
					while (previous.TryTakeSection(tableId, out var tail))
					{
						sections.Add(tail);
					}
				}
				offset += 1 + pointerField;
				payloadLength = 188 - offset;
				if (payloadLength <= 0)
				{
					i += 188;
					continue;
				}
			}
			if (!builders.TryGetValue(packetPid, out var builder))
			{
				builder = new SectionBuilder();
				builders[packetPid] = builder;
			}
			// A new section starts here, so any unfinished bytes for this PID are dropped first.
			if (payloadStart)
			{
				builder.Reset();
			}
			builder.Add(data, i + offset, payloadLength);
			while (builder.TryTakeSection(tableId, out var section))
			{
				sections.Add(section);
			}
			i += 188;
		}
		return sections;
	}

	private static void ParsePatSection(byte[] section, Dictionary<int, ServiceRecord> services)
	{
		if (section.Length < 8)
		{
			return;
		}
		int sectionLength = ((section[1] & 0xF) << 8) | section[2];
		int end = Math.Min(section.Length, 3 + sectionLength - 4);
		// Entries follow the 8-byte header, 4 bytes each: a program number and a 13-bit PID;
		// program 0 is skipped, and a repeated program keeps the last PID.
		int pos = 8;
		while (pos + 4 <= end)
		{
			int programNumber = (section[pos] << 8) | section[pos + 1];
			int pmtPid = ((section[pos + 2] & 0x1F) << 8) | section[pos + 3];
			pos += 4;
			if (programNumber == 0)
			{
				continue;
			}
			if (!services.TryGetValue(programNumber, out var service))
			{
				service = new ServiceRecord { ProgramNumber = programNumber };
				services[programNumber] = service;
			}
			service.PmtPid = pmtPid;
		}
	}

	private static void ParseSdtSection(byte[] section, Dictionary<int, ServiceRecord> services)
	{
		if (section.Length < 11)
		{
			return;
		}
		int sectionLength = ((section[1] & 0xF) << 8) | section[2];
		int end = Math.Min(section.Length, 3 + sectionLength - 4);
		int pos = 11;
		while (pos + 5 <= end)
		{
			int serviceId = (section[pos] << 8) | section[pos + 1];
			int descriptorsLength = ((section[pos + 3] & 0xF) << 8) | section[pos + 4];
			pos += 5;
			int descriptorsEnd = Math.Min(pos + descriptorsLength, end);
			string serviceName = StringTable.CachedString003();
			string providerName = StringTable.CachedString003();
			int serviceType = 0;
			while (pos + 2 <= descriptorsEnd)
			{
				int descriptorTag = section[pos];
				int descriptorLength = section[pos + 1];
				if (pos + 2 + descriptorLength > descriptorsEnd)
				{
					break;
				}
				// Tag 72 holds a service type byte, then a length-prefixed provider name and a
				// length-prefixed service name, each checked against the descriptor's end.
				if (descriptorTag == 72 && descriptorLength >= 3)
				{
					serviceType = section[pos + 2];
					int providerLength = section[pos + 3];
					int providerStart = pos + 4;
					if (providerStart + providerLength <= pos + 2 + descriptorLength)
					{
						providerName = DecodeDvbString(section, providerStart, providerLength);
						int nameLength = section[providerStart + providerLength];
						int nameStart = providerStart + providerLength + 1;
						if (nameStart + nameLength <= pos + 2 + descriptorLength)
						{
							serviceName = DecodeDvbString(section, nameStart, nameLength);
						}
					}
				}
				pos += 2 + descriptorLength;
			}
			pos = descriptorsEnd;
			// Services found only in the SDT are added too; the names start from a string-table
			// default, and names and type overwrite only when set.
			if (!services.TryGetValue(serviceId, out var service))
			{
				service = new ServiceRecord { ProgramNumber = serviceId };
				services[serviceId] = service;
			}
			if (!string.IsNullOrEmpty(serviceName))
			{
				service.ServiceName = serviceName;
			}
			if (!string.IsNullOrEmpty(providerName))
			{
				service.ProviderName = providerName;
			}
			if (serviceType != 0)
			{
				service.ServiceType = serviceType;
			}
		}
	}

	private static string DecodeDvbString(byte[] data, int offset, int length)
	{
		if (length <= 0)
		{
			return StringTable.CachedString003();
		}
		int start = offset;
		int count = length;
		// A leading byte below 32 is skipped as a control byte, not text.
		if (count > 0 && data[start] < 32)
		{
			start++;
			count--;
		}
		try
		{
			return Encoding.GetEncoding(StringTable.CachedString319()).GetString(data, start, count).Trim();
		}
		catch
		{
			// If getting or decoding with the named encoding throws, the bytes are read as ASCII.
			return Encoding.ASCII.GetString(data, start, count).Trim();
		}
	}
}

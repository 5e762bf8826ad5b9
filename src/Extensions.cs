/*
 * Static extension helpers used across the program. They cover in-place sorting of lists, document
 * type codes, file bytes, hex, Base64 and SHA-256 conversions, a ListView hit test, and JSON
 * packets over TCP and UDP. WritePacketAsync and ReadPacketAsync use the same frame: a 5-byte
 * header holding a marker of 1 and a big-endian length, then the JSON body. Every UDP send and
 * receive goes through WithTimeoutAndCancellation.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ObveNor
{
	public static class Extensions
	{
		/// <summary>
		/// Sorts a copy, then moves each element into its sorted position with RemoveAt and Insert,
		/// so the list object itself is kept. For example, [3,1,2] sorts to [1,2,3]. At i=0 the 1
		/// is found at index 1 and moved to the front, giving [1,3,2]. At i=1 the 2 is found at
		/// index 2 and moved, giving [1,2,3].
		/// </summary>
		public static void Sort<T>(this IList<T> collection, Comparison<T> comparison)
		{
			var sorted = new List<T>(collection);
			sorted.Sort(comparison);
			for (int i = 0; i < sorted.Count; i++)
			{
				int j = collection.IndexOf(sorted[i]);
				if (j != i)
				{
					T temp = collection[j];
					collection.RemoveAt(j);
					collection.Insert(i, temp);
				}
			}
		}

		/// <summary>
		/// Any unknown code, including null, falls through to Nieokreslony.
		/// </summary>
		public static TypDokumentu GetDocumentType(this string type)
		{
			switch (type)
			{
				case "PR": return TypDokumentu.Paragon;
				case "PA": return TypDokumentu.ParagonAnulowany;
				case "WN": return TypDokumentu.WydrukNiefiskalny;
				case "RD": return TypDokumentu.RaportDobowy;
				case "RF": return TypDokumentu.RaportFiskalizacji;
				case "ZE": return TypDokumentu.Zdarzenie;
				default: return TypDokumentu.Nieokreslony;
			}
		}

		public static async Task<Byte[]> ReadFileDataAsync(this string file)
		{
			using (var memory = new MemoryStream())
			using (var stream = File.OpenRead(file))
			{
				await stream.CopyToAsync(memory);
				return memory.ToArray();
			}
		}

		public static async Task WriteFileDataAsync(this string file, byte[] data, int offset, int length)
		{
			using (var stream = File.Create(file))
			using (var memory = new MemoryStream(data, offset, length, false))
				await memory.CopyToAsync(stream);
		}

		public static async Task WriteFileDataAsync(this string file, byte[] data)
			=> await WriteFileDataAsync(file, data, 0, data.Length);

		/// <summary>
		/// Produces uppercase hex, two characters per byte with the high nibble first. For example,
		/// byte 0x3F gives "3F" and 0x0A gives "0A".
		/// </summary>
		public static string BytesToHex(byte[] data, int offset, int length)
		{
			var chars = new char[2 * length];
			int pos = 0;
			for (int i = 0; i < length; i++)
			{
				byte b = data[offset++];
				int hi = b >> 4;
				int lo = b & 15;
				chars[pos++] = (char)(hi < 10 ? '0' + hi : 'A' + hi - 10);
				chars[pos++] = (char)(lo < 10 ? '0' + lo : 'A' + lo - 10);
			}
			return new string(chars);
		}

		public static string BytesToHex(this byte[] data)
			=> BytesToHex(data, 0, data.Length);

		/// <summary>
		/// Subtracts 48 from digits, 55 from uppercase letters and 87 from lowercase ones, so 'A'
		/// and 'a' both become 10. For example, "3f" gives 3 and 15, which is byte 0x3F. Only count
		/// / 2 pairs are read, so an odd count ignores the last character.
		/// </summary>
		public static byte[] HexToBytes(string hex, int start, int count)
		{
			var result = new byte[count / 2];
			int hi, lo;

			for (int i = 0; i < result.Length; i++)
			{
				hi = hex[start++];
				hi = hi - (hi < 58 ? 48 : hi < 97 ? 55 : 87);
				lo = hex[start++];
				lo = lo - (lo < 58 ? 48 : lo < 97 ? 55 : 87);
				result[i] = (byte)(hi << 4 | lo);
			}

			return result;
		}

		public static byte[] HexToBytes(this string hex)
			=> HexToBytes(hex, 0, hex.Length);

		public static byte[] GetBytes(this string text, Encoding enc = null)
		{
			if (enc == null)
				enc = Encoding.UTF8;
			return enc.GetBytes(text);
		}

		public static string GetText(this byte[] data, Encoding enc = null)
		{
			if (enc == null)
				enc = Encoding.UTF8;
			return enc.GetString(data);
		}

		public static byte[] DecB64(this string b64)
			=> Convert.FromBase64String(b64);

		public static string DecB64S(this string b64)
			=> DecB64(b64).GetText();

		public static string EncB64(this byte[] data)
			=> Convert.ToBase64String(data);

		public static string EncB64(this string text)
			=> text.GetBytes().EncB64();

		public static string EscB64(this string b64)
			=> b64.Replace("/", "\\/");

		public static string UnescB64(this string b64)
			=> b64.Replace("\\/", "/");

		/// <summary>
		/// Maps the URL-safe alphabet back to standard Base64 and pads the text to a multiple of
		/// four. For a 6-character input, (6 + 3) &amp; ~3 = 8, so two '=' are appended.
		/// </summary>
		public static byte[] DecB64U(this string text)
			=> (text.Replace("_", "/").Replace("-", "+").PadRight((text.Length + 3) & ~3, '=')).DecB64();

		public static string DecB64US(this string text)
			=> text.DecB64U().GetText();

		/// <summary>
		/// Produces the URL-safe form without padding; DecB64U restores the padding before
		/// decoding.
		/// </summary>
		public static string EncB64U(this byte[] data)
			=> data.EncB64().Replace("/", "_").Replace("+", "-").TrimEnd('=');

		public static string EncB64U(this string text)
			=> text.GetBytes().EncB64U();

		public static byte[] Sha256(byte[] data, int offset, int length)
		{
			using (var sha = SHA256.Create())
				return sha.ComputeHash(data, offset, length);
		}

		public static byte[] Sha256(this byte[] data)
			=> Sha256(data, 0, data.Length);

		public static byte[] Sha256(this string text, Encoding enc = null)
		{
			if (enc == null)
				enc = Encoding.UTF8;
			return Sha256(enc.GetBytes(text));
		}

		public static byte[] GetBytes(this BitmapSource bitmap)
		{
			BmpBitmapEncoder img = new BmpBitmapEncoder();
			using (MemoryStream stream = new MemoryStream())
			{
				img.Frames.Add(BitmapFrame.Create(bitmap));
				img.Save(stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Converts the point to screen coordinates once, then into each item container's own
		/// coordinates. Returns the index of the first item whose rendered bounds contain the
		/// point, or -1 if none does.
		/// </summary>
		public static int ItemIndexFromPosition(this ListView listView, Point position)
		{
			Point p = listView.PointToScreen(position);
			for (int i = 0; i < listView.Items.Count; i++)
			{
				ListViewItem lvi = listView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
				if (VisualTreeHelper.GetDescendantBounds(lvi).Contains(lvi.PointFromScreen(p)))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Checks the token again after the write, so a cancellation that arrives during the write
		/// ends in OperationCanceledException even when the bytes went out.
		/// </summary>
		public static async Task WriteAsync(this TcpClient client, byte[] data, int offset, int count, CancellationToken cancellationToken)
		{
			await client.GetStream().WriteAsync(data, offset, count, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();
		}

		public static async Task WritePacketAsync<T>(this TcpClient client, T packet, CancellationToken cancellationToken)
		{
			byte[] data = JsonHelper.Serialize(packet);
			// Byte 0 is the marker 1 and bytes 1 to 4 hold the body length, most significant
			// first. A 300-byte body gives the header 1, 0, 0, 1, 44.
			byte[] hdr = new byte[5] { 1, (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length };
			await client.WriteAsync(hdr, 0, hdr.Length, cancellationToken);
			await client.WriteAsync(data, 0, data.Length, cancellationToken);
		}

		/// <summary>
		/// Loops until exactly length bytes have arrived, because one stream read may return fewer.
		/// A read of zero bytes means the peer closed the connection and throws
		/// EndOfStreamException.
		/// </summary>
		public static async Task<byte[]> ReadAsync(this TcpClient client, int length, CancellationToken cancellationToken)
		{
			byte[] buf = new byte[length];
			int pos = 0;
			while (pos < length)
			{
				int read = await client.GetStream().ReadAsync(buf, pos, length - pos, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();
				if (read == 0)
					throw new EndOfStreamException();
				pos += read;
			}
			return buf;
		}

		public static async Task<T> ReadPacketAsync<T>(this TcpClient client, CancellationToken cancellationToken)
		{
			byte[] hdr = await client.ReadAsync(5, cancellationToken);
			int len = (hdr[1] << 24) + (hdr[2] << 16) + (hdr[3] << 8) + hdr[4];
			// Rejects a frame whose marker is not 1 or whose length is over 1048576 bytes before
			// the body buffer is allocated.
			if ((hdr[0] != 1) || (len > 1048576))
				throw new InvalidDataException();
			return JsonHelper.Deserialize<T>(await client.ReadAsync(len, cancellationToken));
		}

		/// <summary>
		/// Waits for the first of three tasks: the given task, a delay of timeout milliseconds, or
		/// a completion source completed by the token's registration. Cancellation is checked
		/// first; a task still running after that means a timeout. The given task is not stopped in
		/// either case. If it faulted, Result throws an AggregateException wrapping its error.
		/// </summary>
		public static async Task<T> WithTimeoutAndCancellation<T>(this Task<T> task, int timeout, CancellationToken cancellationToken)
		{
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
			using (cancellationToken.Register(o => ((TaskCompletionSource<bool>)o).TrySetResult(true), tcs))
			{
				Task delay = Task.Delay(timeout);
				await Task.WhenAny(task, delay, tcs.Task);
				cancellationToken.ThrowIfCancellationRequested();
				if (!task.IsCompleted)
					throw new TimeoutException();
				return task.Result;
			}
		}

		/// <summary>
		/// UdpClient.SendAsync takes a buffer and a length that starts at index 0. So the slice is
		/// copied into a new buffer only when offset is above zero; with offset 0 the first length
		/// bytes of data are sent directly.
		/// </summary>
		public static async Task SendAsync(this UdpClient client, IPEndPoint destination, byte[] data, int offset, int length, int timeout, CancellationToken cancellationToken)
		{
			byte[] buf;
			if (offset > 0)
			{
				buf = new byte[length];
				Array.Copy(data, offset, buf, 0, length);
			}
			else
				buf = data;
			await client.SendAsync(buf, length, destination).WithTimeoutAndCancellation(timeout, cancellationToken);
		}

		public static async Task SendAsync(this UdpClient client, IPEndPoint destination, string text, int timeout, CancellationToken cancellationToken)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			await client.SendAsync(destination, data, 0, data.Length, timeout, cancellationToken);
		}

		/// <summary>
		/// Returns the sender's endpoint together with the deserialized datagram, so one datagram
		/// must hold a whole JSON value.
		/// </summary>
		public static async Task<Tuple<IPEndPoint, T>> ReadPacketAsync<T>(this UdpClient client, int timeout, CancellationToken cancellationToken)
		{
			UdpReceiveResult res = await client.ReceiveAsync().WithTimeoutAndCancellation(timeout, cancellationToken);
			return new Tuple<IPEndPoint, T>(res.RemoteEndPoint, JsonHelper.Deserialize<T>(res.Buffer));
		}
	}
}

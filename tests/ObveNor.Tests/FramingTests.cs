/*
 * Checks the packet extension methods on real loopback sockets. Over TCP, WritePacketAsync sends
 * byte 1, a big-endian 32-bit length and the UTF-8 JSON, and ReadPacketAsync reads it back into a
 * Response class. The reader throws InvalidDataException for another marker or for a length over
 * 1048576, and EndOfStreamException when the peer closes inside a frame. The UDP overload takes a
 * timeout in milliseconds and a token, gives the sender with the parsed reply, throws
 * TimeoutException when nothing comes, and stops sooner when the token is cancelled.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ObveNor.Tests
{
    public class FramingTests
    {
        /// <summary>
        /// A single ReadAsync may return fewer bytes than asked, so it loops until all length bytes
        /// are in.
        /// </summary>
        private static async Task<byte[]> ReadAllAsync(TcpClient client, int length)
        {
            var buf = new byte[length];
            int pos = 0;
            while (pos < length)
                pos += await client.GetStream().ReadAsync(buf, pos, length - pos);
            return buf;
        }

        [Fact]
        public async Task PacketIsMarkerBigEndianLengthAndJsonAndReadsBack()
        {
            using (var c = await Connection.OpenAsync())
            {
                await c.Client.WritePacketAsync(new RequestInfo(), CancellationToken.None);
                var json = Encoding.UTF8.GetBytes("{\"command\":\"info\"}");
                // The request body {"command":"info"} is 18 bytes, so the expected header is 1, 0,
                // 0, 0, 18.
                var frame = await ReadAllAsync(c.Server, 5 + json.Length);
                Assert.Equal(new byte[] { 1, 0, 0, 0, (byte)json.Length }, frame[..5]);
                Assert.Equal(json, frame[5..]);

                // A 300-character model makes the body longer than 255 bytes, so the round trip
                // only works if the reader combines more than the last length byte.
                var response = new ResponseInfo { code = 0, message = "OK", result = new ResponseInfoResult { nrUnik = "ABC0123456789", model = new string('m', 300) } };
                await c.Server.WritePacketAsync(response, CancellationToken.None);
                var read = await c.Client.ReadPacketAsync<ResponseInfo>(CancellationToken.None);
                Assert.Equal("ABC0123456789", read.result.nrUnik);
                Assert.Equal(300, read.result.model.Length);
            }
        }

        /// <summary>
        /// The first header has marker 2; the second announces 0x00100001 = 1048577 bytes, one more
        /// than the 1048576 limit.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 2, 0, 0, 0, 2 })]
        [InlineData(new byte[] { 1, 0, 0x10, 0, 1 })]
        public async Task WrongMarkerOrLengthOverOneMebibyteIsRejected(byte[] header)
        {
            using (var c = await Connection.OpenAsync())
            {
                await c.Server.GetStream().WriteAsync(header, 0, header.Length);
                await Assert.ThrowsAsync<InvalidDataException>(() => c.Client.ReadPacketAsync<ResponseInfo>(CancellationToken.None));
            }
        }

        [Fact]
        public async Task PeerClosingMidFrameEndsTheStream()
        {
            using (var c = await Connection.OpenAsync())
            {
                // The header announces 20 bytes but only two follow before the close, so the body
                // read hits the end of the stream.
                var partial = new byte[] { 1, 0, 0, 0, 20, (byte)'{', (byte)'"' };
                await c.Server.GetStream().WriteAsync(partial, 0, partial.Length);
                c.Server.Close();
                await Assert.ThrowsAsync<EndOfStreamException>(() => c.Client.ReadPacketAsync<ResponseInfo>(CancellationToken.None));
            }
        }

        [Fact]
        public async Task UdpReadTimesOutOrGivesTheSenderAndTheReply()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var data = Encoding.UTF8.GetBytes("{\"code\":0,\"result\":{\"model\":\"M\",\"nrUnik\":\"ABC0123456789\"}}");
                await sender.SendAsync(data, data.Length, (IPEndPoint)receiver.Client.LocalEndPoint);
                // The datagram is already waiting, so the 2000 ms read returns at once; the later
                // 200 ms read finds nothing and times out.
                var reply = await receiver.ReadPacketAsync<ResponseInfo>(2000, CancellationToken.None);
                Assert.Equal(sender.Client.LocalEndPoint, reply.Item1);
                Assert.Equal("ABC0123456789", reply.Item2.result.nrUnik);
                await Assert.ThrowsAsync<TimeoutException>(() => receiver.ReadPacketAsync<ResponseInfo>(200, CancellationToken.None));
            }
        }

        [Fact]
        public async Task CancellationStopsTheWaitBeforeTheTimeout()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var cts = new CancellationTokenSource(100))
            {
                // The token fires after 100 ms, long before the 60000 ms timeout; ThrowsAnyAsync
                // also accepts TaskCanceledException, which derives from
                // OperationCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => receiver.ReadPacketAsync<ResponseInfo>(60000, cts.Token));
            }
        }
    }
}

/*
 * Tests TcpStream, the transport the device tests connect through, against a bare TcpListener on a
 * free loopback port. Every call goes through a Begin/End pair. The first test opens the stream,
 * writes a query that the peer reads, reads the peer's answer, closes, then reads after Dispose.
 * The second covers an open with nothing listening and a close on a stream that was never opened.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using SELROVIA.Config.Streams;
using Xunit;

namespace SELROVIA.Tests
{
    public class TcpStreamTests
    {
        [Fact]
        public void OpensWritesReadsAndCloses()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var stream = new TcpStream("127.0.0.1", port);

            Assert.True(stream.EndOpen(stream.BeginOpen(null, null)));
            Assert.Equal($"tcp://127.0.0.1:{port}", stream.ToString());
            using var peer = listener.AcceptTcpClient();
            var link = peer.GetStream();

            var query = Encoding.ASCII.GetBytes("$snrget\r\n");
            Assert.Equal(query.Length, stream.EndWrite(stream.BeginWrite(query, 0, query.Length, null, null)));
            var got = new byte[query.Length];
            var total = 0;
            while (total < got.Length) total += link.Read(got, total, got.Length - total);
            Assert.Equal(query, got);

            var answer = Encoding.ASCII.GetBytes("$snrans,12345\r\n");
            link.Write(answer, 0, answer.Length);
            var buffer = new byte[64];
            var read = stream.EndRead(stream.BeginRead(buffer, 0, buffer.Length, null, null));
            Assert.Equal("$snrans,12345\r\n", Encoding.ASCII.GetString(buffer, 0, read));

            stream.EndClose(stream.BeginClose(null, null));
            // A zero-byte read on the peer shows the close reached it.
            Assert.Equal(0, link.Read(buffer, 0, buffer.Length));
            stream.Dispose();
            // A read after Dispose ends with -1 instead of throwing.
            Assert.Equal(-1, stream.EndRead(stream.BeginRead(buffer, 0, buffer.Length, null, null)));
            listener.Stop();
        }

        [Fact]
        public void EndOpenIsFalseWhenNothingListensAndAStreamNeverOpenedCloses()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees the port, so the connect below is refused.
            listener.Stop();

            var stream = new TcpStream("127.0.0.1", port);
            Assert.False(stream.EndOpen(stream.BeginOpen(null, null)));
            stream.Dispose();

            // A disconnect before the open has run closes and disposes as DeviceModel.Close does.
            var unopened = new TcpStream("127.0.0.1", port);
            unopened.EndClose(unopened.BeginClose(null, null));
            unopened.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ValneVio.Ethernet;
using ValneVio.ArtNet;
using ValneVio.ArtNet.Poll;
using ValneVio.IniFile;
using ValneVio.Xml;
using Xunit;

public class ValneVioCoreTests
{
    class Settings : IIniFileItem2
    {
        [XmlStclSerialized(SaveName = "Count")] private int count;
        [XmlStclSerialized(SaveName = "Text")] private string text = string.Empty;
        [XmlStclSerialized(SaveName = "Item")] private List<int> items = new List<int>();

        public Settings() { }
        public Settings(int count, string text, params int[] items) { this.count = count; this.text = text; this.items.AddRange(items); }
        public string Values => count + "|" + text + "|" + string.Join(",", items);

        public string Name => "Section";
        public bool Load(XmlLoadFile loadFile, XmlNode parent) { return XmlLoadObject.Load(this, loadFile, parent); }
        public void Save(XmlSaveFile saveFile, XmlElement parent) { XmlSaveObject.Save(this, saveFile, parent); }
    }

    [Fact]
    public void XmlSaveLoad_RoundTripsAttributedFieldsThroughFile()
    {
        string path = Path.GetTempFileName();
        try
        {
            var save = new XmlSaveFile();
            Assert.True(save.Init("Root", out XmlElement root, path, null));
            Assert.True(XmlSaveObject.Save(new Settings(42, "a b", 3, 1, 2), save, root));
            Assert.True(save.Close());

            var load = new XmlLoadFile();
            Assert.True(load.Open(path, "Root", null));
            var loaded = new Settings();
            Assert.True(XmlLoadObject.Load(loaded, load, load.RootNode));
            load.Close();
            Assert.Equal("42|a b|3,1,2", loaded.Values);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void XmlUtils_FontKeepsACombinedStyleAndItsSize()
    {
        var doc = new XmlDocument();
        XmlElement root = doc.CreateElement("Root");
        var style = System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic;
        var font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12, style);
        XmlUtils.SaveFont(doc, root, font, "Font");
        System.Drawing.Font loaded = null;
        Assert.True(XmlUtils.TryToLoadFont(root.FirstChild, "Font", ref loaded));
        Assert.Equal(style, loaded.Style);
        Assert.Equal(font.SizeInPoints, loaded.SizeInPoints);
    }

    [Fact]
    public void ArtNetOutPacket_BytesFollowArtDmxLayout()
    {
        var packet = new ArtNetOutPacket();
        packet.InitAndGetArray(7, 1, 0x0102, 4, out byte[] buffer, out int start);
        buffer[start] = 0xAA; buffer[start + 3] = 0x55;

        var expected = new List<byte>(Encoding.ASCII.GetBytes("Art-Net\0"));
        expected.AddRange(new byte[] { 0x00, 0x50, 0, 14, 7, 1, 0x02, 0x01, 0, 4, 0xAA, 0, 0, 0x55 });
        Assert.Equal(expected.ToArray(), new ArraySegment<byte>(packet.BA.Array, 0, packet.BA.UsedLength));
    }

    [Fact]
    public void IniFile2_WritesThenReadsBackSection()
    {
        string app = "ValneVioTest" + Guid.NewGuid().ToString("N");
        try
        {
            Assert.True(new IniFile2(app, "sub", "Settings").SaveFile(new[] { new Settings(5, "x", 9) }));
            var loaded = new Settings();
            Assert.True(new IniFile2(app, "sub", "Settings").TryToLoadFile(new[] { loaded }));
            Assert.Equal("5|x|9", loaded.Values);
        }
        finally
        {
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app), true);
        }
    }

    [Fact]
    public void IPMacMapper_FindsMacOfAddressInArpTable()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        string path = Environment.GetEnvironmentVariable("PATH");
        var cache = typeof(IPMacMapper).GetField("_PIPMacPair", BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            File.WriteAllText(Path.Combine(dir, "arp"), "#!/bin/sh\necho 'Interface: 192.168.0.2 --- 0x3'\necho '  192.168.0.10   44-55-66-77-88-99   dynamic'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "arp")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            cache.SetValue(null, null);
            Assert.Equal("44-55-66-77-88-99", IPMacMapper.FindMacFromIPAddress("192.168.0.10"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            cache.SetValue(null, null);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void GetFreeUDPPort_SkipsPortHeldByTwoSockets()
    {
        Socket Bound(int port)
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(new IPEndPoint(IPAddress.Loopback, port));
            return s;
        }
        using (var a = Bound(0))
        {
            int port = ((IPEndPoint)a.LocalEndPoint).Port;
            using (Bound(port))
                Assert.NotEqual(port, SocketUtils.GetFreeUDPPort(port));
        }
    }

    [Fact]
    public void TcpSocket_AsyncReceiveReportsHowManyBytesCame()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var socket = new SoltetixTCPSocket();
        try
        {
            Assert.True(socket.ConnectBlocking(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
            using (var peer = listener.AcceptSocket())
            {
                Assert.True(socket.BeginAsyncReceiveing(16));
                peer.Send(new byte[] { 1, 2, 3 });
                var buffer = new byte[16];
                int size = 0;
                for (int i = 0; i < 200 && !socket.CopyReceivedData(buffer, out size); i++) System.Threading.Thread.Sleep(10);
                Assert.Equal(3, size);
            }
        }
        finally { socket.Disconnect(); listener.Stop(); }
    }
}

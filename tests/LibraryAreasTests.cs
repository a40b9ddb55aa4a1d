using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using ValneVio.Abstract_Classes;
using ValneVio.ArtNet;
using ValneVio.Laser;
using ValneVio.Laser.Blanking;
using ValneVio.Laser.ILDA;
using ValneVio.MIDI;
using ValneVio.MIDI.Events;
using Xunit;

public class LibraryAreasTests
{
    [Fact]
    public void Ilda_ExportedFrameImportsWithSamePoints()
    {
        string path = Path.GetTempFileName();
        try
        {
            var frame = new LFrame();
            frame.AddPoint(LPoint.MakePoint(-1000, 2000, 1, 255, 0, 0));
            frame.AddPoint(LPoint.MakePoint(3000, -4000, 1, 0, 255, 0));
            frame.AddPoint(LPoint.MakePoint(500, 600, 1, 0, 0, 255));
            var exporter = new ILDAExporter();
            Assert.True(exporter.OpenILDAFile(path));
            // A frame whose only point has multiplier 0 still counts as a frame of its own.
            var unrepeated = new LFrame();
            unrepeated.AddPoint(LPoint.MakePoint(0, 0, 0, 255, 0, 0));
            Assert.True(exporter.AppendFrame(unrepeated, "f0", "test"));
            Assert.True(exporter.AppendFrame(frame, "f1", "test"));
            exporter.Close();

            var importer = new ILDAImporterAdapter(path);
            Assert.Equal(2, importer.GetNumberOfFrames());
            Assert.True(importer.GetFrame(1, out LFrame loaded));
            importer.Close();
            Assert.Equal(frame.Points.Length, loaded.Points.Length);
            for (int i = 0; i < frame.Points.Length; i++)
                Assert.True(LPoint.PointsAreSame(frame.Points[i], loaded.Points[i]), i + ": " + loaded.Points[i]);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Blanking_JumpBetweenLitRunsIsMadeBlank()
    {
        var frame = new LFrame();
        frame.AddPoint(LPoint.MakePoint(0, 0, 1, 255, 0, 0));
        frame.AddPoint(LPoint.MakePoint(100, 0, 1, 0, 0, 0));      // blank move
        frame.AddPoint(LPoint.MakePoint(200, 0, 1, 0, 255, 0));
        new BlankOptimizer().OptimizeFrame(ref frame);
        var pts = frame.Points;
        Assert.Equal(new float[] { 0, 0, 0, 100, 100, 200, 200 }, Array.ConvertAll(pts, p => p.x));
        Assert.Equal(new[] { true, false, true, true, false, false, true }, Array.ConvertAll(pts, p => p.IsBlank));
        Assert.Equal(new byte[] { 10, 0, 15, 0 }, new[] { pts[1].multiplier, pts[2].multiplier, pts[3].multiplier, pts[4].multiplier });
    }

    [Fact]
    public void MidiEvent_SavedThenLoadedKeepsNote()
    {
        var doc = new XmlDocument();
        XmlElement el = doc.CreateElement("Event");
        doc.AppendChild(el);
        EventLoader.Save(doc, el, new NoteEvent(null, 60, 2, false, 100));

        Assert.True(EventLoader.LoadEvent(el, new List<Device>(), out Event loaded));
        var note = Assert.IsType<NoteEvent>(loaded).NoteStruct;
        Assert.Equal(new byte[] { 60, 2, 100, 0 }, new[] { note.note, note.channel, note.velocity, note.isOn });
    }

    class Cmd : ValneVio.Abstract_Classes.ICommand
    {
        public string Name; public Type Required;
        public bool CanBeDiscarded => false;
        public Type RequiredExecutedCmd => Required;
    }
    class Prerequisite : Cmd { }
    class Master : ICommandMaster
    {
        public List<string> Order = new List<string>();
        public void Execute(ValneVio.Abstract_Classes.ICommand c) { Order.Add(((Cmd)c).Name); if (((Cmd)c).Name == "fails") throw new InvalidOperationException(); }
    }

    class PositionControl : ValneVio.GUIUtils.PositionUC
    {
        public void Hold(int x, int y, int ms)
        {
            OnMouseDown(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x, y, 0));
            for (var until = DateTime.Now.AddMilliseconds(ms); DateTime.Now < until; Thread.Sleep(10))
                System.Windows.Forms.Application.DoEvents();
            OnMouseUp(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x, y, 0));
        }
    }

    [Fact]
    public void PositionUC_HoldingTheTopScrollButtonRaisesY()
    {
        using (var control = new PositionControl { Size = new System.Drawing.Size(200, 200) })
        {
            control.Hold(195, 5, 300);
            Assert.True(control.Position.Y > 0, "Y is " + control.Position.Y);
        }
    }

    [Fact]
    public void CommandMachine_RunsDependentCommandAfterItsPrerequisite()
    {
        var master = new Master();
        var machine = new CommandMachine(master);
        machine.Run(new Cmd { Name = "dependent", Required = typeof(Prerequisite) });
        machine.Run(new Prerequisite { Name = "first" });
        machine.ExecuteAllCommands();
        Assert.Equal(new[] { "first", "dependent" }, master.Order);

        // A command that throws doesn't stop the ones queued after it.
        master.Order.Clear();
        machine.Run(new Cmd { Name = "fails" });
        machine.Run(new Cmd { Name = "next" });
        machine.ExecuteAllCommands();
        Assert.Equal(new[] { "fails", "next" }, master.Order);
    }

    class Recorder : IArtNetReceiver
    {
        public byte[] FirstData;
        public readonly ManualResetEventSlim Got = new ManualResetEventSlim();
        public void Receive(Sequence sequence)
        {
            var u = sequence.Universes.Find(x => x.Index == 3);
            if (u != null && FirstData == null) { FirstData = (byte[])u.Data.Clone(); Got.Set(); }
        }
    }

    static byte[] ArtDmx(ushort universe, byte value)
    {
        var p = new byte[18 + 4];
        System.Text.Encoding.ASCII.GetBytes("Art-Net").CopyTo(p, 0);
        p[9] = 0x50; p[11] = 14;                 // OpDmx, protocol version 14
        p[14] = (byte)universe; p[15] = (byte)(universe >> 8);
        p[17] = 4;                               // length 4, big-endian
        for (int i = 18; i < p.Length; i++) p[i] = value;
        return p;
    }

    [Fact]
    public void ArtNetReceiver_HandsOnPacketSentOnLoopback()
    {
        var receiver = new ArtNetReceiever { UdpPort = 16454 };
        var rec = new Recorder();
        receiver.AddReceiver(rec);
        Assert.True(receiver.Start());
        try
        {
            using (var udp = new UdpClient())
            {
                udp.Send(ArtDmx(3, 7), 22, "127.0.0.1", 16454);
                Thread.Sleep(100);
                udp.Send(ArtDmx(3, 9), 22, "127.0.0.1", 16454);   // same universe again: the first frame is handed on
                Assert.True(rec.Got.Wait(3000));
            }
            Assert.Equal(new byte[] { 7, 7, 7, 7 }, rec.FirstData);
        }
        finally { receiver.Stop(); }
    }
}

/*
 * Wraps a MIDI device close as a command object: Invoke calls the device's _Close and stores its
 * result, and Result returns false until Invoke has run, because the field defaults to false.
 */
using System.Security;
using ValneVio.SystemUtils.Invoker;
using ValneVio.Xml;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ValneVio.MIDI
{
    public class CloseDeviceInMainThread : InvokationCommand
    {
        private bool result;
        private Device device;
        public CloseDeviceInMainThread(Device device) 
        {
            this.device = device;
        }
        public override void Invoke()
        {
            this.result = this.device._Close();                            
        }
        public override object Result
        {
            get { return result; }
        }
    }
}

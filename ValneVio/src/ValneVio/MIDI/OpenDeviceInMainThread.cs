/*
 * Wraps a call to a device's _Open as an invokable command, keeping the boolean outcome for
 * Result.
 */
using ValneVio.SystemUtils.Invoker;

namespace ValneVio.MIDI
{
    public class OpenDeviceInMainThread : InvokationCommand
    {
        bool result;
        Device device;

        public OpenDeviceInMainThread(Device device)
        {
            this.device = device;
        }

        public override void Invoke()
        {
            result = device._Open();
        }

        /// <summary>
        /// Reports false until Invoke has run.
        /// </summary>
        public override object Result
        {
            get
            {
                return result;
            }
        }
    }
}

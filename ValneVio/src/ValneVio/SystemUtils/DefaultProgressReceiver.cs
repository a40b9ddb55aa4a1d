/*
 * Progress receiver that ignores progress updates and keeps the data array given at construction,
 * plus an end status and an end message that starts empty.
 */
namespace ValneVio.SystemUtils
{
	public class DefaultProgressReceiver : IProgressReceiver
	{
		public DefaultProgressReceiver(object[] data)
		{
			_data = data;
		}
		public void SetProgress(int progress) {}
		public object[] GetData() { return _data; }
		public bool EndStatus { get { return _endStatus; } set { _endStatus = value; } }
		public string EndMessage { get { return _endMessage; } set { _endMessage = value; } }

		private object[] _data;
		private bool _endStatus;
		private string _endMessage = string.Empty;
	}
}

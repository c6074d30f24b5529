/*
 * Configures one server entry: its address, ports, protocol, strategy names, command and tuner
 * limit. It also holds the channels assigned to that server.
 */
using System.Collections.ObjectModel;
using SAT_IP_Transcoder.channels;

namespace SAT_IP_Transcoder.model
{
	public class Servers
	{
		private ObservableCollection<channelTableChannel> _assignedChannels;

		public string id { get; set; }

		public string ip { get; set; }

		public string model { get; set; }

		public string port { get; set; }

		public string portClosingStrategy { get; set; }

		public string tokenStrategy { get; set; }

		public string protocol { get; set; }

		public string command { get; set; }

		public int httpPort { get; set; }

		public int rtspPort { get; set; }

		public int maxTuners { get; set; }

		/// <summary>
		/// The getter creates an empty collection the first time it is read, so callers never get
		/// null. Assigning null is allowed: the next read replaces it with a new empty collection,
		/// and any earlier contents are lost.
		/// </summary>
		public ObservableCollection<channelTableChannel> AssignedChannels
		{
			get
			{
				if (_assignedChannels == null)
				{
					_assignedChannels = new ObservableCollection<channelTableChannel>();
				}
				return _assignedChannels;
			}
			set
			{
				_assignedChannels = value;
			}
		}
	}
}

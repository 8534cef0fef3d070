/*
 * Holds a server's name, Ip and port; ToString joins them as key=value pairs.
 */
namespace MelbeTix {
	public class MultiplayerServer {
		
		private string name;

		private string ip;

		private int port;

		public MultiplayerServer ()
		{
		}

		
		public string Name {
			get {
				return this.name;
			}
			set {
				name = value;
			}
		}

		public string Ip {
			get {
				return this.ip;
			}
			set {
				ip = value;
			}
		}

		public int Port {
			get {
				return this.port;
			}
			set {
				port = value;
			}
		}
		
		public override string ToString () {
			
			// A fresh object prints as name=,ip=,port=0, since null strings concatenate as empty.
			return "name="+this.name+",ip="+ip+",port="+port;
			
		}

		
		
	}
}

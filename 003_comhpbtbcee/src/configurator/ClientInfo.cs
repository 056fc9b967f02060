/*
 * Holds one client's ID, on/off state and repository path, and can be built from a parsed
 * parameter table. The public parameterless constructor and read-write properties let the settings
 * store serialize it as the ClientInfo elements of ArrayOfClientInfo.
 */
using System;
using System.Collections;
using System.Text;

namespace com.hp.btb.cee.configurator
{
  public class ClientInfo
	{
		public const string CLIENT_ON_STATE = "on"; 
		public const string CLIENT_OFF_STATE = "off";
		public const string REPOSITORY_PROPERTY_NAME = "repository"; 
		public const string STATE_PROPERTY_NAME = "state";

		private string repositoryPath;
    private string state;
    private string id;

		/// <summary>
		/// Defaults: empty ID and path, state "off".
		/// </summary>
		public ClientInfo()
		{
			id = ""; repositoryPath="";
			state = CLIENT_OFF_STATE;
		}

		/// <summary>
		/// Reads the "repository" and "state" keys. An empty repository path is accepted but an
		/// empty state is not. The state text is not checked against "on" or "off".
		/// </summary>
		public ClientInfo(string clientId, Hashtable configParams)
		{
			this.id = clientId;
			repositoryPath = (string)configParams[REPOSITORY_PROPERTY_NAME];
			state = (string)configParams[STATE_PROPERTY_NAME];
			if (this.repositoryPath == null || this.state == null)
				throw new Exception ("Cannot create ClientInfo due to missing required properties");
			if (state.Length==0)
				throw new Exception ("Cannot create ClientInfo due to Empty required properties");			
		}

		public string State {
			get {return state;}
			set {state=value;}
		}

		public string ID {
			get {return id;}
			set {id=value;}
		}

		public string RepositoryPath {
			get {return repositoryPath;}
			set {repositoryPath=value;}
		}

		/// <summary>
		/// Produces output such as "ClientInfo-\nid=kumo|state=on|path=...|".
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("ClientInfo-\n");
			sb.Append("id="+id+"|");
			sb.Append("state="+state+"|");
			sb.Append("path="+repositoryPath+"|");
			return sb.ToString();
		}
	}
}

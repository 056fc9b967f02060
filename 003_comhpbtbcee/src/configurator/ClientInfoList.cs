/*
 * Named list type used as the CeeConfig.ClientInfoList setting value.
 */
using System.Collections.Generic;

namespace com.hp.btb.cee.configurator
{
    public class ClientInfoList : List<ClientInfo>
    {
        public ClientInfoList()
		    {
		    }
	  }
}

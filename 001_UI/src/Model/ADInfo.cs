/*
 * Plain data holder for one directory server entry: an integer ID plus domain, NetBIOS domain,
 * address, port, search DN, DN type and search password, each a get/set pair over a private field
 * with no checks.
 */
namespace Model
{
	public class ADInfo
	{
		/// <summary>
		/// ADInfoManager.Add overwrites this with the highest stored ID plus one.
		/// </summary>
		private int m_iID;
		private string m_strDomainName;
		private string m_strNetbiosDomain;
		private string m_strIP;
		private string m_strPort;
		private string m_strSearchingDN;
		private DnType m_DnType;
		private string m_strSearchingPwd;

		public int ID
		{
			get { return m_iID; }
			set { m_iID = value; }
		}
		public string DomainName
		{
			get { return m_strDomainName; }
			set { m_strDomainName = value; }
		}
		public string NetbiosDomain
		{
			get { return m_strNetbiosDomain; }
			set { m_strNetbiosDomain = value; }
		}
		public string IP
		{
			get { return m_strIP; }
			set { m_strIP = value; }
		}
		public string Port
		{
			get { return m_strPort; }
			set { m_strPort = value; }
		}
		public string SearchingDN
		{
			get { return m_strSearchingDN; }
			set { m_strSearchingDN = value; }
		}
		public DnType DnType
		{
			get { return m_DnType; }
			set { m_DnType = value; }
		}
		public string SearchingPwd
		{
			get { return m_strSearchingPwd; }
			set { m_strSearchingPwd = value; }
		}
	}
}

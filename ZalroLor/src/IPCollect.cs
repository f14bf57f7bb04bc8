/*
 * Finds this machine's network details, reports them to a fixed HTTPS endpoint and reads back a
 * list of LAN servers from the same endpoint. IPCollect builds a ClientInfo from the first
 * IP-enabled adapter found through WMI, and HTTPSHelper sends it as query-string fields or parses
 * the reply lines into ClientInfo records. HTTPSHelper's static constructor registers a
 * certificate check before either of its calls first runs. Network and parsing exceptions in
 * HTTPSHelper are not caught, so they reach IPCollect's callers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Management;

namespace ZalroLor
{
    #region HTTPS辅助类
    class HTTPSHelper
    {
        /// <summary>
        /// Api地址
        /// </summary>
        const string ApiUri = "https://www.vendor.example/product/IPCollect.aspx";

        /// <summary>
        /// 静态构造方法
        /// </summary>
        static HTTPSHelper()
        {
            //添加验证回调方法
            ServicePointManager.ServerCertificateValidationCallback += CheckValidationResult;
        }

        #region 验证回调方法
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Errors the platform already found reject the certificate outright; the checks below
            // can only reject further, never accept.
            if (sslPolicyErrors != SslPolicyErrors.None) return false;

            DateTime now = DateTime.Now;
            string expirationText = certificate.GetExpirationDateString();
            // The expiration string is local time parsed with the current culture, so it is
            // compared against local DateTime.Now.
            DateTime expiration = Convert.ToDateTime(expirationText);
            if (now > expiration) return false;

            string subject = certificate.Subject;
            if (subject.IndexOf("www.vendor.example") < 0) return false;

            return true;
        }
        #endregion

        public static ClientInfo[] GetLANServer()
        {
            // Capacity 2 is only a starting size; the list grows with the reply.
            List<ClientInfo> servers = new List<ClientInfo>(2);

            HttpWebRequest req = WebRequest.Create(ApiUri) as HttpWebRequest;
            WebResponse rp = req.GetResponse();
            if (rp != null)
            {
                using (StreamReader r = new StreamReader(rp.GetResponseStream()))
                {
                    //第一行是状态字符串
                    if(r.ReadLine() == "SUCCESS")
                    {
                        //读取信息，保存成列表
                        string line;
                        while ( (line = r.ReadLine() ) != null)
                        {
                            string[] pairs = line.Split('&');
                            ClientInfo item = new ClientInfo();
                            // Every entry from this list is tagged "Server" in place of a hardware
                            // key.
                            item.HDKEY = "Server";
                            servers.Add(item);
                            foreach(string pair in pairs)
                            {
                                string[] keyValue = pair.Split('=');
                                // A value that itself contains '=' splits into three parts and is
                                // skipped; unknown keys are ignored and values are not
                                // URL-decoded.
                                if (keyValue.Length == 2)
                                {
                                    switch (keyValue[0])
                                    {
                                        case "LANIP": item.LANIP = keyValue[1]; break;
                                        case "LANPort": item.LANPort = keyValue[1]; break;
                                        case "ComputerName": item.ComputerName = keyValue[1]; break;
                                        // The wire name ServiceName maps to AppName.
                                        case "ServiceName": item.AppName = keyValue[1]; break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return servers.ToArray();
        }

        public static bool SetLANServer(ClientInfo remoteServerInfo)
        {
            // Values are escaped for the query string, so '&', '=' or spaces inside them reach the
            // service as they are; a null value is sent empty.
            string url = string.Format(
                ApiUri + "?HDKey={0}&LANIP={1}&LANPort={2}&ServiceName={3}&ComputerName={4}", 
                WebUtility.UrlEncode(remoteServerInfo.HDKEY), 
                WebUtility.UrlEncode(remoteServerInfo.LANIP),
                WebUtility.UrlEncode(remoteServerInfo.LANPort), 
                WebUtility.UrlEncode(remoteServerInfo.AppName), 
                WebUtility.UrlEncode(remoteServerInfo.ComputerName)
                );
            
            string line;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            WebResponse rp = req.GetResponse();
            if (rp != null)
            {
                using (Stream s = rp.GetResponseStream())
                {
                    using (StreamReader r = new StreamReader(s))
                    {
                        line = r.ReadLine();
                        // Only the first line counts, compared case-insensitively, so "Success"
                        // and "SUCCESS" both return true; an empty body gives null and false.
                        if (line != null && line.ToLower() == "success") return true;
                    }
                }
            }

            return false;
        }
    }
    #endregion

    /// <summary>
    /// 客户端的网络信息
    /// </summary>
    public class ClientInfo
    {
        public ClientInfo()
        {
            // An entry that never receives a port reads "0", also for list lines that omit
            // LANPort.
            LANPort = "0";
        }

        string _WANIP;
        /// <summary>
        /// 外网IP
        /// </summary>
        public string WANIP
        {
            get { return _WANIP; }
            set { _WANIP = value; }
        }

        string _LANIP;
        /// <summary>
        /// 局域网IP
        /// </summary>
        public string LANIP
        {
            get { return _LANIP; }
            set { _LANIP = value; }
        }
        
        string _LANPort;
        /// <summary>
        /// 链接局域网使用的端口
        /// </summary>
        public string LANPort
        {
            get { return _LANPort; }
            set { _LANPort = value; }
        }

        string _ComputerName;
        /// <summary>
        /// 计算机名
        /// </summary>
        public string ComputerName
        {
            get { return _ComputerName; }
            set { _ComputerName = value; }
        }

        string _AppName;
        /// <summary>
        /// 客户端应用名称
        /// </summary>
        public string AppName
        {
            get { return _AppName; }
            set { _AppName = value; }
        }

        /// <summary>
        /// Holds the adapter MAC without colons for local info, or "Server" for list entries.
        /// </summary>
        string _HDKEY;
        /// <summary>
        /// 服务器间交换信息用的特征串
        /// </summary>
        public string HDKEY
        {
            get { return _HDKEY; }
            set { _HDKEY = value; }
        }
    }
    
    /// <summary>
    /// 局域网服务器管理类
    /// </summary>
    public class IPCollect
    {
        /// <summary>
        /// 获取本地计算机网络信息
        /// </summary>
        public ClientInfo GetNetworkInfo()
        {
            try
            {
                ClientInfo ret = new ClientInfo();

                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                // The first adapter with IPEnabled true wins; if none is found, only AppName is
                // set and LANPort stays "0".
                foreach (ManagementObject mo in moc)
                {
                    // Each visited object is disposed, including the one left through break.
                    using (mo)
                    {
                        if ((bool)mo["IPEnabled"])
                        {
                            // "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
                            ret.HDKEY = mo["MacAddress"].ToString().Trim().Replace(":", "");
                            // Takes the first address WMI lists for the adapter.
                            ret.LANIP = (mo["IPAddress"] as string[])[0];
                            ret.ComputerName = mo["DNSHostName"].ToString();
                            ret.LANPort = "0";
                            break;
                        }
                    }
                }
                // The WMI objects hold COM resources, so they are released here.
                moc.Dispose();
                mc.Dispose();
                ret.AppName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                // "App.vshost" becomes "App", so both process names report the same AppName.
                ret.AppName = ret.AppName.Replace(".vshost", "");
                return ret;
            }
            catch
            {
                // Any failure, such as a null WMI property or a query error, turns into null
                // rather than an exception.
                return null;
            }
        }

        /// <summary>
        /// 使用HTTPS协议上报本机网络信息
        /// </summary>
        public bool IPReport()
        {
            ClientInfo p = this.GetNetworkInfo();
            // A null from GetNetworkInfo stops here without a network call; exceptions from
            // SetLANServer are not caught.
            if (p == null) return false;
            return HTTPSHelper.SetLANServer(p);
        }

        /// <summary>
        /// 使用HTTPS协议获取局域网服务器列表
        /// </summary>
        public ClientInfo[] GetComputerList()
        {
            // Exceptions from the request or the certificate check pass straight to the caller.
            return HTTPSHelper.GetLANServer();
        }
    }
}

/*
 * Activates, deactivates and verifies a license by posting form data to a license server and
 * reading fields out of the text reply, then records the outcome in the registry and in Si.
 * PostData sends each request, GetAck pulls named values out of the reply, and ActivateLicense and
 * DeactivateLicense wrap single server actions. ActivateLicenseMain and DeactivateLicenseMain
 * drive the user-facing flows with message boxes. CheckLicenseMain runs LocalLicenseChecker before
 * the online check, because that call loads the stored license key that the online check posts.
 */
using RapidDict.Variable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;


namespace RapidDict.Model
{
    class LicenseOperator
    {

        EncryptOperation enc = new EncryptOperation();
        RegistryOperation reg = new RegistryOperation();
        /// <summary>
        /// Machine name sent as registered_domain and looked for in the server's list of domains;
        /// set in the constructor and stripped of backslashes by CheckLicenseMain.
        /// </summary>
        string localDm = null;
        /// <summary>
        /// Posted as the secret_key field with every request.
        /// </summary>
        private static string sk = "YOUR_SECRET_KEY";
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public LicenseOperator()
        {
            localDm = enc.GetMachineName();            
        }
        /// <summary>
        /// Returns true only when the deactivate action reports success; Si.indivisualKey and Si.la
        /// are then cleared, while the registry values are not touched here.
        /// </summary>
        internal async Task<bool> DeactivateLicenseMain(string licenseStr)
        {
            if (string.IsNullOrEmpty(licenseStr))
            {
                return false;
            }
            // The check request goes out first, so a server with no answer stops the flow before
            // any deactivate request is made.
            string check = await PostData(licenseStr, Slm.CHECK, localDm);
            if (string.IsNullOrEmpty(check))
            {
                MessageBox.Show("サーバーから応答がありません。", "未応答",MessageBoxButton.OK,MessageBoxImage.Warning);
                return false;
            }
            GetAck(check, Slm.C_STATUS);

            string result = await DeactivateLicense(licenseStr, localDm);
            if (result == Slm.R_SUCCESS)
            {
                Si.indivisualKey = null;
                Si.la = false;
                return true;
            }
            else if( result == Slm.R_ERROR)
            {
                MessageBox.Show("何かしらの原因で認証削除処理が失敗しました。", "失敗",MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // An empty result means DeactivateLicense has already shown a communication failure,
            // so no second message appears.
            return false;
        }
        /// <summary>
        /// Returns Si.la as set by the branch taken: an unknown number, an active license, a
        /// blocked or expired one, or a pending one that still needs activation.
        /// </summary>
        internal async Task<bool> ActivateLicenseMain(string licenseStr)
        {
            string check = await PostData(licenseStr, Slm.CHECK, localDm);
            if (string.IsNullOrEmpty(check))
            {
                logger.Warn("network license check : no response");
                MessageBox.Show("サーバーから応答がありません。", "未応答",MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // GetAck returns every value found for the field; only the first one decides here.
            List<String> result = GetAck(check,Slm.C_RESULT);
            if(result[0] == Slm.R_ERROR)
            {
                logger.Warn("network license check : license number is not exist.");
                MessageBox.Show("入力されたライセンス番号は有効な番号ではありません。\n\r入力間違いがないかご確認ください。", "未認証", MessageBoxButton.OK, MessageBoxImage.Error);
                Si.la = false;
                return false;
            }
            List<String> license_status = GetAck(check, Slm.C_STATUS);
            List<String> license_registered_domain = GetAck(check, "\"registered_domain\"");            
            if (license_status[0] == Slm.R_ACTIVE)
            {
                // If this machine is already among the registered domains, the license is only
                // written to the registry again, with no new activate request.
                if (license_registered_domain.Contains(localDm))
                {
                    reg.MakeNewRegData(licenseStr, localDm);
                    Si.la = true;
                    logger.Info("network license check : license recognized");
                    MessageBox.Show("サーバーにてライセンスが確認されました。", "認証済み", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Otherwise activation registers this machine. An error result means the
                    // server refused it, which the message reports as the license being in use on
                    // another PC.
                    string activate_result = await ActivateLicense(licenseStr, localDm);                    
                    if(activate_result == Slm.R_SUCCESS)
                    {
                        reg.MakeNewRegData(licenseStr, localDm);
                        Si.useMainEijiro = true;
                        Si.useEijiro = true;
                        Si.la = true;
                        logger.Info("network license check : license recognized");
                    }else if(activate_result == Slm.R_ERROR)
                    {
                        Si.la = false;
                        logger.Warn("network license check : license number is already used.");
                        MessageBox.Show("認証に失敗しました。すでに別のPCにて認証されています。", "未認証", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if (license_status[0] == Slm.R_BLOCKED || license_status[0] == Slm.R_EXPIRED)
            {
                Si.la = false;
                logger.Error("network license check : ignored ライセンス無効");
                MessageBox.Show("ライセンスはすでに無効です。","無効",MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (license_status[0] == Slm.R_PENDING)
            {
                // A pending license is activated directly. An empty result from a failed request
                // leaves Si.la as it was, and only the message from ActivateLicense appears.
                string result_pending = await ActivateLicense(licenseStr, localDm);
                if (result_pending == Slm.R_SUCCESS)
                {
                    reg.MakeNewRegData(licenseStr, localDm);
                    Si.useMainEijiro = true;
                    Si.useEijiro = true;
                    Si.la = true;
                    logger.Info("network license check : license recognized");
                    MessageBox.Show("認証されました。", "認証済み", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (result_pending == Slm.R_ERROR)
                {
                    Si.la = false;
                    logger.Warn("network license check : license number can not inform to server by anything reasons.");
                    MessageBox.Show("ライセンスは何かしらの原因により登録できませんでした。", "未認証", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                Si.la = false;
                logger.Warn("network license check : license number can not inform to server by anything reasons.");
                MessageBox.Show("サーバーからの応答内容を認識できません。", "エラー",MessageBoxButton.OK,MessageBoxImage.Warning);
            }
            return Si.la;
        }
        /// <summary>
        /// Returns the first result value of the activate reply, or an empty string when posting or
        /// parsing fails. An empty reply gives GetAck no values, so indexing the list throws and
        /// lands in the catch.
        /// </summary>
        internal async Task<string> ActivateLicense(string key, string domain) {
            string result;
            try
            {
                result = GetAck(await PostData(key, Slm.ACTIVATE, domain), Slm.C_RESULT)[0];
            }
            catch(Exception e)
            {
                MessageBox.Show("何かしらの原因でサーバーとの通信に失敗しました。\n\r\n\r" + e.Message, "失敗", MessageBoxButton.OK, MessageBoxImage.Error);
                result = string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Works like ActivateLicense, but with the deactivate action.
        /// </summary>
        internal async Task<string> DeactivateLicense(string key, string domain){
            string result;
            try
            {
                result = GetAck(await PostData(key, Slm.DEACTIVATE, domain), Slm.C_RESULT)[0];
            }
            catch (Exception e)
            {
                MessageBox.Show("何かしらの原因でサーバーとの通信に失敗しました。\n\r\n\r" + e.Message, "失敗", MessageBoxButton.OK, MessageBoxImage.Error);
                result = string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Posts a check with no license key. An error result means the server answered (OK) and
        /// any other result gives DISCON. An exception gives ERR, including indexing the empty list
        /// from an empty reply.
        /// </summary>
        internal async Task<Con> CheckServer()
        {
            try
            {
                string server_result = await CheckLicenseServer();
                if (GetAck(server_result, Slm.C_RESULT)[0] == Slm.R_ERROR)
                {
                    logger.Info("Con.OK");
                    return Con.OK;
                }
                else
                {
                    logger.Info("Con.DISCON");
                    return Con.DISCON;
                }                
            }
            catch(Exception ex)
            {
                logger.Error("Error -> {0}",ex.Message);
                return Con.ERR;
            }
            
        }
        /// <summary>
        /// Scans the raw reply text rather than parsing it as JSON. Example: with itemName
        /// "\"registered_domain\"" and text {"registered_domain":"PC1"}, the name is found at 1 and
        /// the colon at 20. start_pos becomes 22, past the colon and opening quote, and the closing
        /// quote is at 25, so "PC1" is added. Values must be quoted and follow the colon directly.
        /// </summary>
        internal List<string> GetAck(string result, string itemName)
        {
            int start = 0;
            int start_pos = 0;
            int first = 0;
            List<string> ret = new List<string>();

            while (start != -1)
            {
                // Each search resumes one past the previous closing quote, so repeated fields such
                // as several registered domains are all collected.
                start = first + 1;
                start = result.IndexOf(itemName, start);
                if (start == -1)
                {
                    break;
                }
                start_pos = result.IndexOf(":", start + itemName.Length) + 2;
                first = result.IndexOf("\"", start_pos + 1);
                ret.Add(result.Substring(start_pos, first - start_pos));
            }

            //      convert registered domain list before response.
            if (itemName == Slm.C_DOMAIN)
            {
                for (int i = 0; i < ret.Count; i++)
                {
                    // Drops control characters and the backslashes of escapes in the reply. A
                    // domain sent as DOMAIN\\PC and the machine name DOMAIN\PC, stripped the same
                    // way in CheckLicenseMain, both become DOMAINPC and can match.
                    ret[i] = new string(ret[i].Where(c => !char.IsControl(c)).ToArray());
                    ret[i] = ret[i].Replace("\\", "");
                }
            }
            return ret;
        }



        /// <summary>
        /// Sends just the action and the secret key, with no license number or domain;
        /// CheckLicenseServer calls this overload.
        /// </summary>
        internal async Task<string> PostData(string activate_way)
        {
            var values = new Dictionary<string, string>
            {
                //      license request post code
                {"slm_action",activate_way },
                //  license secret key
                {"secret_key",sk },
            };
            FormUrlEncodedContent content = new FormUrlEncodedContent(values);
            try
            {
                HttpClient client = new HttpClient();
                // Timeout is 9000 ms (9 s). Any exception, not only a timeout, shows the timeout
                // message and returns an empty string, which callers read as no response.
                client.Timeout = TimeSpan.FromMilliseconds(9000);
                HttpResponseMessage response = await client.PostAsync("https://licenseserver.example/", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                logger.Error("network license check : time out");
                MessageBox.Show("サーバーへ接続を試みましたがタイムアウトしました。\n\r\n\r" + e.Message, "失敗", MessageBoxButton.OK, MessageBoxImage.Error);
                return string.Empty;
            }
        }
        /// <summary>
        /// Adds registered_domain and license_key, so each request refers to one license on this
        /// machine.
        /// </summary>
        internal async Task<string> PostData(string licenseNumber, string activate_way, string domain)
        {
            var values = new Dictionary<string, string>
            {
                //      license request post code
                {"slm_action",activate_way },
                //  license secret key
                {"secret_key",sk },
                //  device domain
                {"registered_domain",domain },
                //  license number
                {"license_key",licenseNumber }
            };
            FormUrlEncodedContent content = new FormUrlEncodedContent(values);
            try
            {
                HttpClient client = new HttpClient();
                client.Timeout = TimeSpan.FromMilliseconds(9000);
                HttpResponseMessage response = await client.PostAsync("https://licenseserver.example", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                logger.Error("network license check : time out");
                MessageBox.Show("サーバーへ接続を試みましたがタイムアウトしました。\n\r\n\r" + e.Message, "失敗", MessageBoxButton.OK, MessageBoxImage.Error);                
                return string.Empty;
            }
        }
        /// <summary>
        /// When the server is not OK, the local registry result is returned as it is, so the last
        /// stored state is used offline. When it is OK, the stored key is checked again, and ACK
        /// requires this machine to appear in the reply's registered domains.
        /// </summary>
        internal async Task<Ans> CheckLicenseMain()
        {
            Ans result;
            try
            {                
                result = LocalLicenseChecker();
                var CheckServerResult = await CheckServer();
                if (CheckServerResult != Con.OK)
                {                    
                    return result;
                }                
                else
                {
                    if (!string.IsNullOrEmpty(Si.indivisualKey))
                    {
                        string ack = await PostData(Si.indivisualKey, Slm.CHECK, localDm);
                        if (string.IsNullOrEmpty(ack))
                        {
                            logger.Error("Ans.ERR");
                            return Ans.ERR;
                        }
                        // FirstOrDefault gives null when the reply has no result field; null and
                        // any value other than error or success fall through to the final ACK.
                        string check = GetAck(ack, Slm.C_RESULT).FirstOrDefault();
                        if (check == Slm.R_ERROR)
                        {
                            logger.Warn("network license check, : local OK, error -> 未認証");
                            Si.la = false;
                            return Ans.NON;
                        }
                        else if (check == Slm.R_SUCCESS)
                        {
                            List<string> regd = GetAck(ack, Slm.C_DOMAIN);
                            // This changes the field itself, so later requests from this instance
                            // send the name without backslashes.
                            localDm = localDm.Replace("\\", "");
                            if (regd.Count!=0 && regd.Contains(localDm))
                            {
                                logger.Info("Ans.ACK");
                                Si.la = true;
                                return Ans.ACK;
                            }
                            else
                            {
                                logger.Info("Ans.NON 1");
                                Si.la = false;
                                return Ans.NON;
                            }
                        }
                    }
                    else
                    {
                        // With no stored key there is nothing to verify online, so NON is
                        // returned.
                        logger.Info("Ans.NON 2");
                        Si.la = false;
                        return Ans.NON;
                    }

                    return Ans.ACK;
                }
            }
            catch (Exception e)
            {
                logger.Error("CheckLicenseMain error -> {0}",e.Message);
                return Ans.ERR;
            }
        }

        /// <summary>
        /// Returns NON when either registry value is missing, NAK when the stored machine name
        /// differs from this machine, ACK when it matches, and ERR on any exception.
        /// </summary>
        internal Ans LocalLicenseChecker()
        {
            try
            {
                //   regkey "K"  local machine name
                string lkreg = reg.GetRegkeyK();
                //  regkey "L"  licence number
                string lnreg = reg.GetRegkeyL();
                //      if reg was empty -> not register            
                if (string.IsNullOrEmpty(lkreg) || string.IsNullOrEmpty(lnreg))
                {                    
                    Si.la = false;
                    logger.Warn("localDM check : NON");
                    return Ans.NON;
                }
                // The key is decrypted before the machine name comparison, so Si.indivisualKey is
                // set even when NAK is returned.
                Si.indivisualKey = enc.GetDecryptString(lnreg);                
                if (localDm != lkreg)
                {                    
                    //      dm mitsmatched ->change
                    Si.la = false;
                    logger.Error("localDM check : ライセンス無効");
                    return Ans.NAK;
                }
                //      local machine name is corerct.  "L" reg find
                //      next : check license status
                Si.la = true;
                logger.Info("localDM check : ACK");
                return Ans.ACK;
            }
            catch (Exception e)
            {
                logger.Error("check error :" + e.Message);
                return Ans.ERR;
            }
        }

        internal async Task<string> CheckLicenseServer()
        {
            logger.Info("Post Slm.CHECK");
            return await PostData(Slm.CHECK);
        }
        

    }
}

/*
 * Gates plugin features behind a server-side licence record and registers users against that
 * record. CheckLicenseAndLog first asks the server for a minimum version, then reads a local JSON
 * file holding the employee id. If that file is missing it shows LoginWindow first. It looks the
 * user up with the id and a token from GetAuthTokenAsync, and returns true only when the record's
 * is_active flag is true. RegisterUser writes the server record and then the local file that later
 * checks read, so registration must succeed before a check can pass without the login dialog.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RevitPlugin
{
    public static class LicenseManager
    {
        /// <summary>
        /// Root of every server URL; the version and usage-log endpoints are formed by appending a
        /// suffix to it.
        /// </summary>
        private static readonly string BaseUrl = "https://licenses.example/rest/v1/licenses";
        private static readonly string ApiKey = "YOUR_API_KEY";

        /// <summary>
        /// Local file that records who is registered; UpdateLocalLicenseFile writes it and
        /// CheckLicenseAndLog deletes it when the server has no matching record.
        /// </summary>
        private static readonly string LocalLicensePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RevitPluginLibrary\\license_data.json");

        /// <summary>
        /// One client is shared by all requests, and it uses the system proxy with the Windows
        /// user's credentials.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true, Proxy = WebRequest.GetSystemWebProxy() });

        
        /// <summary>
        /// Compared against the server's minimum version in CheckAppVersion, and sent with each
        /// usage log.
        /// </summary>
        private const string AppVersion = "1.1";

        /// <summary>
        /// Returns true only when the version check passes, a local id exists, and the server
        /// reports the matching record as active; every failure path returns false after showing a
        /// dialog.
        /// </summary>
        public static bool CheckLicenseAndLog(string featureName)
        {
            // The OR keeps protocols that are already enabled and adds TLS 1.2.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            try
            {
                // 강제 업데이트 모듈 검사
                if (!CheckAppVersion()) return false; 

                // With no local file, the modal login dialog must return true before the file is
                // read; cancelling it ends the check.
                if (!File.Exists(LocalLicensePath))
                {
                    LoginWindow loginWin = new LoginWindow();
                    if (loginWin.ShowDialog() != true) return false;
                }

                string rawLocalData = File.ReadAllText(LocalLicensePath);
                JObject localJson = JsonConvert.DeserializeObject<JObject>(rawLocalData);
                string employeeId = localJson["employee_id"].ToString();
                
                string safeEmployeeId = employeeId.Replace(".", "_dot_");

                // Task.Run moves the async call to the thread pool, so blocking here does not wait
                // on the caller's synchronization context.
                string authToken = Task.Run(() => GetAuthTokenAsync()).GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(authToken)) throw new Exception("IP 확인 실패");

                string url = BaseUrl + "?id=eq." + safeEmployeeId + "&registered_pc=eq." + authToken;

                string responseString = Task.Run(async () => {
                    return await _httpClient.GetStringAsync(url);
                }).GetAwaiter().GetResult();

                // An empty body or "[]" means no record matched. Deleting the local file makes the
                // next check show the login dialog again.
                if (string.IsNullOrWhiteSpace(responseString) || responseString == "[]")
                {
                    TaskDialog db = new TaskDialog("Admin Backdoor");
                    db.MainInstruction = "관리자 수동 개방 코드 입력";
                    db.MainContent = "자동 승인 대기 중 관리자 연락이 필요할 시 아래 데이터 유형을 확인해주세요.";
                    db.ExpandedContent = $"사번: {employeeId}\nIP: {url}\n\n서버 데이터: {responseString}";
                    db.Show();

                    File.Delete(LocalLicensePath); 
                    return false;
                }

                JObject dataObject = JObject.Parse(responseString);
                // A missing is_active field counts as inactive.
                bool isActive = dataObject["is_active"] != null && (bool)dataObject["is_active"];

                if (!isActive)
                {
                    TaskDialog.Show("허가 대기 중", "관리자의 최종 승인이 완료되지 않았습니다.");
                    return false;
                }

                // 허가된 사용 로그 데이터 포워딩 (Fire and Forget)
                _ = Task.Run(() => LogUsageAsync(safeEmployeeId, featureName, authToken));
                
                // The usage log is started without awaiting it, so logging failures never change
                // this result.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing employee_id or a failed request, is shown to
                // the user and denies access.
                TaskDialog.Show("시스템 예외 발생", "라이선스 서버 연결에 실패했습니다. 네트워크 설정을 확인하세요.\n\n" + ex.Message);
                return false;
            }
        }

        // Native Auto-Update 체크 모듈 (Bootstrapping)
        private static bool CheckAppVersion()
        {
            try
            {
                // Asks the server for the minimum client version it accepts.
                string versionCheckUrl = BaseUrl + "_versions" + "?app_name=eq.AdminPanel&select=version" + ApiKey;
                
                string response = Task.Run(async () => {
                    return await _httpClient.GetStringAsync(versionCheckUrl);
                }).GetAwaiter().GetResult();

                // No version data means there is nothing to enforce, so the check passes.
                if (string.IsNullOrWhiteSpace(response) || response == "[]") return true;

                response = response.Trim('"');
                Version currentVersion = new Version(AppVersion);
                // The server value must have at least a major and a minor part. A bare "2" makes
                // Version throw, and the catch below then lets the check pass.
                Version minVersion = new Version(response);

                // For example, client "1.1" against a server minimum of "1.2" shows the update
                // dialog and blocks use.
                if (currentVersion < minVersion)
                {
                    TaskDialog updateDialog = new TaskDialog("필수 업데이트 알림");
                    updateDialog.MainInstruction = "새로운 중앙 서버 버전이 감지되었습니다.";
                    updateDialog.MainContent = "RPA Library Plugin 최적화를 위한 기능 패운포인트 내역이 업로드되었습니다.\nCloudflare R2에 업로드된 최신본을 다운로드하여 적용하십시오.";
                    updateDialog.ExpandedContent = string.Format("로컬 클라이언트 버전: {0}\n서버 최소 요구 버전: {1}", currentVersion, minVersion);
                    updateDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                    updateDialog.Show();
                    return false;
                }
                return true;
            }
            catch
            {
                // Network or parse errors never block use; only a confirmed newer minimum does.
                return true;
            }
        }


        /// <summary>
        /// Returns the token string, or null after showing a message box; callers treat null or
        /// empty as a failed check.
        /// </summary>
        private static async Task<string> GetAuthTokenAsync()
        {
            try
            {
                string authUrl = "https://auth.example/v1/token?key=" + ApiKey;
                var content = new StringContent("{}", Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync(authUrl, content).ConfigureAwait(false);
                string body = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    System.Windows.Forms.MessageBox.Show("인증 실패: " + body, "인증 오류");
                    return null;
                }

                JObject json = JObject.Parse(body);
                // A success response without a token field also yields null.
                return json["token"]?.ToString();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("IP 확인 오류: " + ex.Message, "네트워크 오류");
                return null;
            }
        }

        /// <summary>
        /// Creates the server record and then the local file. It returns true only after a
        /// follow-up GET finds the record.
        /// </summary>
        public static async Task<bool> RegisterUser(string name, string email, string channel)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // Declared outside the try so the catch can show it; it stays empty if the failure
            // happens before the URL is built.
            string debugUrl = "";
            try
            {
                string authToken = await GetAuthTokenAsync();
                
                if (string.IsNullOrEmpty(authToken))
                {
                    System.Windows.Forms.MessageBox.Show("허가 거부: IP 파악 실패", "시스템 예외 발생");
                    return false;
                }

                // URL 특수문자(.) 파괴 방어
                string safeRegId = email.Replace(".", "_dot_");
                // Uses the same id-and-token filter as CheckLicenseAndLog, so a later check finds
                // this record.
                string url = BaseUrl + "?id=eq." + safeRegId + "&registered_pc=eq." + authToken;
                debugUrl = url;

                JObject payload = new JObject();
                payload["name"] = name;
                payload["email"] = email;
                payload["license_type"] = channel;
                payload["registered_pc"] = Environment.MachineName;
                payload["registered_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                payload["is_active"] = true;
                string jsonPayload = payload.ToString(Formatting.None);
                
                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                // HTTP PUT 업데이트
                var response = await _httpClient.PutAsync(url, content).ConfigureAwait(false);
                
                if (!response.IsSuccessStatusCode)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("허가 거부(상태 코드: {0})\nReason: {1}\nDebugURL: {2}", response.StatusCode, response.ReasonPhrase, url), "통신 에러");
                    return false;
                }

                // Waits briefly before reading the record back to confirm the PUT took effect.
                await Task.Delay(500);
                string verifyResponse = await _httpClient.GetStringAsync(url).ConfigureAwait(false);

                if (string.IsNullOrWhiteSpace(verifyResponse) || verifyResponse == "[]")
                {
                    System.Windows.Forms.MessageBox.Show("등록 확인 실패: " + url, "등록 오류");
                    return false;
                }

                // Stores the raw email. CheckLicenseAndLog applies the same dot encoding when it
                // reads it.
                UpdateLocalLicenseFile(email, name);
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("허가 거부(예외 발생):\n" + ex.Message + "\nDebugURL: " + debugUrl, "오류");
                return false;
            }
        }

        /// <summary>
        /// Overwrites the whole file. WriteAllText does not create the folder, so a missing folder
        /// throws, and RegisterUser reports that through its catch.
        /// </summary>
        private static void UpdateLocalLicenseFile(string email, string name)
        {
            JObject localContent = new JObject();
            localContent["employee_id"] = email; // 로컬 클라이언트 경로는 원본 사번 유지
            localContent["name"] = name;

            File.WriteAllText(LocalLicensePath, localContent.ToString());
        }

        /// <summary>
        /// The date prefix in the id gives each employee one log key per calendar day.
        /// </summary>
        private static async Task LogUsageAsync(string employeeId, string featureName, string authToken)
        {
            try
            {
                if (string.IsNullOrEmpty(authToken)) return;

                string today = DateTime.Now.ToString("yyyy-MM-dd");
                string url = BaseUrl + "_usage_logs?id=eq." + today + "_" + employeeId + "&registered_pc=eq." + authToken;

                JObject payload = new JObject();
                payload["feature_name"] = featureName;
                payload["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                payload["pc_name"] = Environment.MachineName;
                payload["app_version"] = AppVersion;
                string jsonPayload = payload.ToString(Formatting.None);

                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                await _httpClient.PostAsync(url, content).ConfigureAwait(false);
            }
            catch
            {
                // 클라이언트 통신 지연 방지: 로그 전송 실패 시 조용히 무시
            }
        }
    }
}

/*
 * Runs a license check as a coroutine started from Start, driving the UI through UnityEvents and
 * waiting on the shared ProgramState field that outside callbacks advance. On iOS or tvOS, or when
 * As_iOS is set, it first asks the server for a state flag through Web.CheckServerState and waits
 * for OnState or OnError. If the network fails at that step, a valid saved record lets the flow go
 * on. Otherwise it reads the saved record, sends the license key through Web.SendLicenseKey, and
 * waits for OnResponse or OnError. An accepted reply is written to a file under the persistent
 * data path, and FinalAction is raised at the end. Every dialog wait is released only by a call to
 * OK().
 */
using UnityEngine;
using BelteMex.Network;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System.IO;

namespace EVVAVEX
{
    public class EVVAVEX_Verify : MonoBehaviour
    {
        /// <summary>
        /// The coroutine sets OnWait before each wait. OnState moves the state to
        /// OnCheckStateFinish and OnResponse moves it to OnSeverVerifyComplete. OK() sets OK, which
        /// ends any dialog wait.
        /// </summary>
        public enum CheckState
        {
            Begin,
            OnWait,
            OnCheckStateFinish,
            OnSeverVerifyComplete,
       
            OK
        }

        public Json_EVVAVEX Web;
        public bool Use_Debug;

        [Tooltip("假裝在iOS平台上")]
        public bool As_iOS;

        public string LicenseKey;
        public string ProductName = "打火英雄";
        public string LicenseKeyRecordName = "LicenseKey.dat";

        /// <summary>
        /// Serialized so the current step shows in the inspector. It is written both by the
        /// coroutine and by the callbacks, and each WaitUntil polls it every frame.
        /// </summary>
        [SerializeField]
        private CheckState ProgramState;

        /// <summary>
        /// Comes from the server state reply through OnState, or is forced true when the state
        /// check fails offline but a valid record exists. When it is true, the license key round
        /// trip is skipped.
        /// </summary>
        private bool m_UseCheat;
        private bool m_Valid;
        /// <summary>
        /// Set by OnError and cleared by the coroutine before each request. It is the second
        /// condition that ends a request wait, next to the state change.
        /// </summary>
        private bool m_NetworkError;
        private int m_ValidError;

        public string PersistentDataPath;

        /// <summary>
        /// Holds the encrypted payload that IsValid checks and WriteRecord saves. It comes from
        /// disk or from the last OnResponse, and it is null after a failed or undecodable reply.
        /// </summary>
        private string msgEnc;

        public bool Valid
        {
            get
            {
                return m_Valid;
            }
        }

        public bool UseCheat
        {
            get
            {
                return m_UseCheat;
            }
        }

        /// <summary>
        /// Releases whichever wait in OnVerify is waiting on CheckState.OK: the key input, network
        /// error, incorrect key or success dialogs.
        /// </summary>
        public void OK()
        {
            ProgramState = CheckState.OK;
        }

        /// <summary>
        /// Only raises the flag. OnVerify decides between retrying and falling back to the saved
        /// record.
        /// </summary>
        public void OnError(JsonOperation_ErrorCode code, string error, Dictionary<string, string> responseHeaders, WebRequestDataBase data)
        {
            if (Use_Debug)
            {
                Debug.Log("error code:" + code + (error != null ? " error:" + error : string.Empty));
            }
            m_NetworkError = true;
        }

        /// <summary>
        /// The decode here feeds only the debug log; the real check happens later in IsValid on
        /// msgEnc. A failed reply or an exception clears msgEnc so that IsValid returns false. The
        /// state always moves on, so the wait ends either way.
        /// </summary>
        public void OnResponse(bool success, Json_EVVAVEX.EVVAVEX_Response_CODE code, object data)
        {
            msgEnc = data as string;
            string decData=null;
            try
            {
                if (success)
                {
                    decData = Web.RsaDecode(msgEnc);
                    if (Use_Debug)
                    {
                        Debug.Log(string.Format("suc: {0} code:{1} data:{2}", success, code, decData));
                    }
                }
                else
                {
                    msgEnc = null;
                }
            }
            catch (Exception ex)
            {
                if (Use_Debug)
                {
                    Debug.Log(ex.Message);
                }
                msgEnc = null;
            }
            ProgramState = CheckState.OnSeverVerifyComplete;
        }

        public void SetLicenseKey(InputField input)
        {
            // Dashes are removed, so "AB12-CD34" is stored as "AB12CD34".
            LicenseKey = input.text.Replace("-", string.Empty);
        }
        public void SetLicenseKey(string key)
        {
            LicenseKey = key.Replace("-", string.Empty);
        }


        /// <summary>
        /// Handles the server state reply. Advancing to OnCheckStateFinish ends the first wait in
        /// the iOS branch of OnVerify.
        /// </summary>
        public void OnState(bool useCheat)
        {
            if (Use_Debug)
            {
                Debug.Log("cheat:" + useCheat);
            }
            m_UseCheat = useCheat;
            ProgramState = CheckState.OnCheckStateFinish;
        }

        [Serializable]
        public class BoolEvent : UnityEngine.Events.UnityEvent<bool> { }

        public UnityEngine.Events.UnityEvent OnDisplayInputLicenseKey;
        public UnityEngine.Events.UnityEvent OnDisplayVerifySuccess;
        public UnityEngine.Events.UnityEvent OnDisplayNetworkError;
        public UnityEngine.Events.UnityEvent OnDisplayIncorrectLicenseKey;

        public BoolEvent OnDisplayPleaseWait;

        public UnityEngine.Events.UnityEvent FinalAction;


        /// <summary>
        /// Overwrites any existing record file. Errors are swallowed and logged only in debug mode,
        /// so a failed save is silent.
        /// </summary>
        private void WriteRecord(string data)
        {
            StreamWriter sw = null;
            try
            {
                if (Use_Debug)
                {
                    Debug.Log("Save to path: " + Application.persistentDataPath + "/" + LicenseKeyRecordName);
                }
                sw = new StreamWriter(Application.persistentDataPath + "/" + LicenseKeyRecordName);
                sw.Write(data);
            }
            catch (Exception ex)
            {
                if (Use_Debug)
                {
                    Debug.Log(ex.Message);
                }
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }
        /// <summary>
        /// Returns the whole file, or null when it can't be opened, for example when no record has
        /// been saved yet.
        /// </summary>
        private string ReadRecord()
        {
            StreamReader sr = null;
            string str = null;
            try
            {
                if (Use_Debug)
                {
                    Debug.Log("Read from path: " + Application.persistentDataPath + "/" + LicenseKeyRecordName);
                }
                sr = new StreamReader(Application.persistentDataPath + "/" + LicenseKeyRecordName);
                str = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                if (Use_Debug)
                {
                    Debug.Log(ex.Message);
                }
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            return str;
        }

        /// <summary>
        /// Any parse exception gives null, which IsValid treats as an invalid record.
        /// </summary>
        private JSONClass ParseJSON(string recStr)
        {
          
            try
            {
                JSONClass json = JSON.Parse(recStr).AsObject;
                return json;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// Decodes with Web.RsaDecode, parses the JSON, and accepts the record only when deviceID
        /// equals Web.UUID and productName equals ProductName. A null input, a decode failure or a
        /// parse failure all return false. key is written only on success, so otherwise the
        /// caller's value stays as it was.
        /// </summary>
        private bool IsValid(string msgEnc, ref string key)
        {
            bool ret = false;

            JSONClass result = null;
            try
            {
                if (msgEnc != null)
                {
                    string str = Web.RsaDecode(msgEnc);
                    if (Use_Debug)
                    {
                        Debug.Log(str);
                    }
                    if (str != null)
                    {
                        result = ParseJSON(str);
                    }
                }

                if (result != null)
                {
                    ret = true;

                    // &= keeps ret false once any check fails, so licenseKey is read only when
                    // both fields match.
                    ret &= result["deviceID"].Value == Web.UUID;
                    ret &= result["productName"].Value == ProductName;
                    if (ret)
                    {
                        key = result["licenseKey"].Value;
                    }
                }
            }
            catch (Exception e)
            {
            }
            return ret;
        }

        IEnumerator OnVerify()
        {
            // Copied into a public field so it can be seen in the inspector.
            PersistentDataPath = Application.persistentDataPath;

            if (Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.tvOS
                || As_iOS)
            {
                // Repeats until the state reply arrives, or until a network error is covered by a
                // valid saved record.
                while (true)
                {
                    ProgramState = CheckState.OnWait;
                    m_NetworkError = false;
                    OnDisplayPleaseWait.Invoke(true);
                    Web.CheckServerState(ProductName);

            
                    yield return new WaitUntil(() => { return ProgramState == CheckState.OnCheckStateFinish || m_NetworkError; });
                    OnDisplayPleaseWait.Invoke(false);

                    // Offline with a matching record, the flow continues with m_UseCheat true.
                    // Without one it shows the network error, waits for OK() and sends the state
                    // check again.
                    if (m_NetworkError)
                    {
                        string recStr = ReadRecord();
                        string temp = string.Empty;
                     
                        if (IsValid(recStr, ref temp))
                        {
                            m_UseCheat = true;
                        }
                        else
                        {
                            ProgramState = CheckState.OnWait;
                            OnDisplayNetworkError.Invoke();
                            yield return new WaitUntil(() => { return ProgramState == CheckState.OK; });
                            continue;
                        }
                    }
                    break;
                }
            }
            else
            {
                // Outside iOS and tvOS the flow always goes through license key verification.
                m_UseCheat = false;
            }

            // Starts from the inspector or SetLicenseKey value. A valid record replaces it below.
            string key = LicenseKey;

            if (m_UseCheat)
            {
                m_Valid = true;
            }
            else
            {
                bool validRecordExists = false;

                // A record that still matches this device and product supplies the key, so the
                // input dialog is skipped.
                msgEnc = ReadRecord();
                if (IsValid(msgEnc, ref key))
                {
                    LicenseKey = key;
                    validRecordExists = true;
                }

                while (true)
                {
                    // The wait ends only on OK(), so LicenseKey should already be set through
                    // SetLicenseKey by then.
                    if (!validRecordExists)
                    {
                        ProgramState = CheckState.OnWait;
                        OnDisplayInputLicenseKey.Invoke();
                        yield return new WaitUntil(() => { return ProgramState == CheckState.OK; });
                    }
                   
                    m_NetworkError = false;
                    ProgramState = CheckState.OnWait;

                    OnDisplayPleaseWait.Invoke(true);

                    // Sent even when a valid record exists, so a fresh reply can replace the
                    // stored one.
                    Web.SendLicenseKey(LicenseKey, ProductName);
                    yield return new WaitUntil(() => { return ProgramState == CheckState.OnSeverVerifyComplete || m_NetworkError; });
                    
                    OnDisplayPleaseWait.Invoke(false);

                    // With a valid record, a network error is tolerated. msgEnc still holds the
                    // disk record because OnResponse never ran, so the loop exits and that record
                    // is saved again.
                    if (m_NetworkError)
                    {
                        if (!validRecordExists)
                        {
                            ProgramState = CheckState.OnWait;
                            OnDisplayNetworkError.Invoke();
                            yield return new WaitUntil(() => { return ProgramState == CheckState.OK; });
                            continue;
                        }
                    }
                    else
                    {
                        // msgEnc now holds the server reply. A rejection clears validRecordExists,
                        // so the next pass asks the user for a key.
                        if (!IsValid(msgEnc, ref key))
                        {
                            validRecordExists = false;
                            ProgramState = CheckState.OnWait;
                            OnDisplayIncorrectLicenseKey.Invoke();
                            yield return new WaitUntil(() => { return ProgramState == CheckState.OK; });
                            continue;
                        }
                    }
                    break;
                }
                // Saves the accepted reply, or the unchanged disk record after a network error, to
                // be checked on the next start.
                WriteRecord(msgEnc);
                // The success dialog is shown only when the key was typed in during this run.
                if (!validRecordExists)
                {
                    ProgramState = CheckState.OnWait;
                    OnDisplayVerifySuccess.Invoke();
                    yield return new WaitUntil(() => { return ProgramState == CheckState.OK; });
                }
            }
            // Reached on every path out of verification, including the m_UseCheat path.
            FinalAction.Invoke();
        }

        void Start()
        {
            StartCoroutine(OnVerify());
        }
    }
}

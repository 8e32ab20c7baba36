/*
 * Links the menus to a SignalR hub for login, registration, online statistics, a chat and an
 * online-player count. Hub replies go onto a concurrent queue, and Update takes one reply per
 * frame and branches on its first element as a code. Some replies trigger the next hub call, which
 * chains the statistics loading. A coroutine pings the hub every 10 seconds and shows how many
 * matching replies came back during the previous period.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uSignalR.Hubs;
using System;
using System.Collections.Concurrent;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class NetWorkGame : MonoBehaviour {
    // Адрес на который будет подключаться игра
    public string signalRUrl = @"http://game-server.example/";
    // Создаем подключение
    HubConnection Connection;
    /// <summary>
    /// Proxy for the hub named "NetWorkGame"; every Invoke goes through it, and replies arrive
    /// through the "otvet" subscription.
    /// </summary>
    IHubProxy HubProxy;

    public Text Chat;

    public GameObject CanvasStat;
    public GameObject CanvasStatOnline;
    public GameObject CanvasVhod;
    public GameObject CanvasReg;
    public GameObject Canvasmenu;
    public GameObject CanvasOnlineStat;
    public GameObject CanvasErorr;

    public InputField Login;
    public InputField Password;
    public InputField RegLogin;
    public InputField RegPassword;
    public InputField RegFullName;
    public InputField Message;

    public Text ConsolVhod;
    public Text ConsolReg;

    object[] OtvetObject;
    bool otvetbool = false;
    /// <summary>
    /// Written only by OtvetMessage and read only by Update, so UI and PlayerPrefs are touched only
    /// from Update.
    /// </summary>
    readonly ConcurrentQueue<object[]> Otvety = new ConcurrentQueue<object[]>();

    /// <summary>
    /// Set just before Connection.Start when the network looked reachable at startup;
    /// OnClickStatOnline opens the online screens only while it is true.
    /// </summary>
    bool NetWorkStatus = false;

    void Awake()
    {
        // Reachability is read once here and re-read every 10 seconds by CheckOnline.
        internetReachability = Application.internetReachability;
    }

    // Use this for initialization
    public void Start () {

        StartCoroutine(CheckOnline());

        Connection = new HubConnection(signalRUrl);
        HubProxy = Connection.CreateProxy("NetWorkGame");
        // Every "otvet" message is enqueued for Update to handle.
        HubProxy.Subscribe("otvet").Data += OtvetMessage;


        try
        {
            // When the network is unreachable, the connection is never started and NetWorkStatus
            // stays false.
            if (internetReachability.ToString() == "NotReachable")
            {
                Debug.Log("Нет интернета");
            }
            else
            {
                Debug.Log("Соединение запущено");
                NetWorkStatus = true;
                Connection.Start();
            }
        }
        catch(Exception ex)
        {
            Debug.Log("Ошибкааааа" + ex);
        }
    }

    private static NetworkReachability internetReachability;
    /// <summary>
    /// Starts at 1 for this player and counts "48" replies until CheckOnline shows and resets it.
    /// </summary>
    int OnlinePerson = 1;

    public Text OnlineTextTop;
    public Text OnlineTextMyStat;
    public Text TopScore;
    public Text ErorrText;
    public Text OnlineText;

    public Text OnlineChat;

    public void Update () {

        // Takes at most one reply per frame, so a burst of replies is handled over several frames.
        otvetbool = Otvety.TryDequeue(out OtvetObject);
        if (otvetbool)
        {
            //string 5 - Аккаунта не существует, 4 - неверный пароль, 3 - Успешный вход, 2 - Регистрация пройдена, 1 - аккаунт существует;
            if(OtvetObject[0].ToString() == "1")
            {
                ConsolReg.text = "Сожалеем, но аккаунт с таким логином, уже существует..";
            }
            if (OtvetObject[0].ToString() == "2")
            {
                PlayerPrefs.SetString("PlayerLogin", RegLogin.text);
                PlayerPrefs.DeleteKey("PlayerPassword");
                PlayerPrefs.SetString("PlayerFullName", RegFullName.text);
                CanvasReg.SetActive(false);
                CanvasOnlineStat.SetActive(true);
                LoadOnlineTable();
            }
            if (OtvetObject[0].ToString() == "3")
            {
                PlayerPrefs.SetString("PlayerLogin", Login.text);
                PlayerPrefs.DeleteKey("PlayerPassword");
                PlayerPrefs.DeleteKey("PlayerFullName");
                CanvasVhod.SetActive(false);
                CanvasOnlineStat.SetActive(true);
                LoadOnlineTable();
            }
            if (OtvetObject[0].ToString() == "4")
            {
                ConsolVhod.text = "Не правильный пароль!";
            }
            if(OtvetObject[0].ToString() == "5")
            {
                ConsolVhod.text = "Аккаунта не существует!";
            }
            // Code 6 carries the registered-player count and answers it by uploading every local
            // statistic under the saved login and name.
            if (OtvetObject[0].ToString() == "6")
            {

                OnlineTextTop.text = "Зарегистрировано:[" + OtvetObject[1].ToString() + "]";
                HubProxy.Invoke("NewPersonStat", PlayerPrefs.GetString("PlayerFullName"), PlayerPrefs.GetString("PlayerLogin"), PlayerPrefs.GetInt("RecordScore"), PlayerPrefs.GetInt("StatGame"), PlayerPrefs.GetInt("StatVsegoScore")
                    , PlayerPrefs.GetInt("GameTime"), PlayerPrefs.GetInt("StatHelpProject"));
            }
            // Code 7 asks for this player's own statistics.
            if (OtvetObject[0].ToString() == "7")
            {
                HubProxy.Invoke("PersonStat", PlayerPrefs.GetString("PlayerLogin"));
            }
            // Code 8 carries name, record, games, total score, time and help count in elements 1
            // to 6, saves the name and then requests the top scores.
            if (OtvetObject[0].ToString() == "8")
            {
                PlayerPrefs.SetString("PlayerFullName", OtvetObject[1].ToString());
                OnlineTextMyStat.text = "Name:" + OtvetObject[1].ToString() + " Score " + OtvetObject[2].ToString() + " Game: " + OtvetObject[3].ToString() + " Всего очков " + OtvetObject[4].ToString()
                + " Time " + OtvetObject[5].ToString() + " Help " + OtvetObject[6].ToString();
                HubProxy.Invoke("TopScore");
            }
            // Code 9 carries the top-score table as one text.
            if(OtvetObject[0].ToString() == "9")
            {
                TopScore.text = OtvetObject[1].ToString();
            }
            // Code 48 counts toward the online total only when it names this player's login.
            if(OtvetObject[0].ToString() == "48")
            {
                if(OtvetObject[1].ToString() == PlayerPrefs.GetString("PlayerLogin"))
                {
                    OnlinePerson++;
                    OnlineText.text = OnlinePerson.ToString();
                }
                
            }
            // Code 47 is answered with IamOnline, passing back the value received.
            if (OtvetObject[0].ToString() == "47")
            {
                HubProxy.Invoke("IamOnline", OtvetObject[1].ToString());
            }
            // Code 80 appends one chat line as sender:text.
            if (OtvetObject[0].ToString() == "80")
            {
                OnlineChat.text = OnlineChat.text + OtvetObject[1].ToString() + ":" + OtvetObject[2].ToString() + Environment.NewLine;
            }
            otvetbool = false;
        }

    }

    public void OnButtonSendClick()
    {
    }

    // Кнопка авторизации
    public void OnClikVhod()
    {
        // Checks for empty fields locally; the answer to a hub request comes back as code 3, 4 or
        // 5.
        if (Login.text == string.Empty || Password.text == string.Empty)
        {
            ConsolVhod.text = "Вы не ввели логин или пароль!";
        }
        else
        {
            HubProxy.Invoke("AutrizationPerson", Login.text, Password.text);
        }
    }
     // Кнопка регистрации
    public void OnClikReg()
    {
        if(RegFullName.text == string.Empty || RegLogin.text == string.Empty || RegPassword.text == string.Empty)
        {
            ConsolReg.text = "Ни одно из полей, не должно быть пустым!";
        }
        else
        {
            HubProxy.Invoke("RegistrationNewPerson", RegFullName.text, RegLogin.text, RegPassword.text);
        }
    }

    // Назад с вхождения
    public void OnClikVhodMenu()
    {
        CanvasVhod.SetActive(false);
        Canvasmenu.SetActive(true);
    }


    // Перейти на регистрацию
    public void OnClikVhodReg()
    {
        CanvasVhod.SetActive(false);
        CanvasReg.SetActive(true);
    }


     // Назад с регистрации
    public void OnClikRegMenu()
    {
        CanvasReg.SetActive(false);
        Canvasmenu.SetActive(true);
    }


     // Назад с авторизации
    public void OnClikRegOnlineMenu()
    {
        CanvasOnlineStat.SetActive(false);
        Canvasmenu.SetActive(true);
    }

     // Выйти с аккаунта
    public void OnClikOnlineEixt()
    {
        CanvasOnlineStat.SetActive(false);
        Canvasmenu.SetActive(true);
        // The string "null" marks logged out, matching the default checked by OnClickStatOnline.
        PlayerPrefs.SetString("PlayerLogin", "null");
    }

     // Написать сообщение другим игрокам
    public void OnClikSendMessage()
    {
        if(Message.text != string.Empty)
        {
            HubProxy.Invoke("NewMessagePerson", PlayerPrefs.GetString("PlayerFullName"), Message.text);
            Message.text = string.Empty;
        }
    }


     // Ответ встаёт в очередь Otvety,
     // Update берёт из неё по одному ответу за кадр.
    # region
    void OtvetMessage(object[] obj)
    {
        Otvety.Enqueue(obj);
    }
    # endregion

    public void OnClickStatOnline()
    {
        if (NetWorkStatus)
        {
            CanvasStat.SetActive(false);
            CanvasOnlineStat.SetActive(true);
            // With no saved login, the login screen is shown instead of the statistics.
            if (PlayerPrefs.GetString("PlayerLogin", "null") == "null")
            {
                CanvasOnlineStat.SetActive(false);
                CanvasVhod.SetActive(true);
            }
            else
            {
                LoadOnlineTable();
            }
        }
        else
        {
            StartCoroutine(ErrorMessage("Нет интернета"));
        }
    }


        // Загружает свою статистику + отображает статистику других игроков.
    public void LoadOnlineTable()
    {
        // Starts the chain CountTable, code 6, NewPersonStat, code 7, PersonStat, code 8,
        // TopScore, code 9, which fills in the statistics screen.
        HubProxy.Invoke("CountTable");
    }

    /// <summary>
    /// Shows the message for 4 seconds, then hides the error canvas.
    /// </summary>
    IEnumerator ErrorMessage(string text)
    {
        ErorrText.text = text;
        CanvasErorr.SetActive(true);
        yield return new WaitForSeconds(4f);
        CanvasErorr.SetActive(false);
    }


    IEnumerator CheckOnline()
    {
        while (true)
        {
            // Waits before each check, so the first ping goes out 10 seconds after Start.
            yield return new WaitForSeconds(10f);
            internetReachability = Application.internetReachability;
            if (internetReachability.ToString() == "NotReachable")
            {
                
            }
            else
            {
                // Shows the count gathered over the last period, then restarts at 1 before
                // pinging, e.g. three matching "48" replies before the next tick show "Online
                // [4]".
                OnlinePersonOld = OnlinePerson;
                OnlinePerson = 1;
                OnlineText.text = "Online [" + OnlinePersonOld.ToString() + "]";
                HubProxy.Invoke("OnlinePerson", PlayerPrefs.GetString("PlayerLogin"));
            }
        }
    }

    int OnlinePersonOld = 0;
}

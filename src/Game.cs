/*
 * Runs an endless side-scrolling runner in which Update moves the cube right at speed, trails the
 * camera, adds distance score and builds a new chunk of blocks from a random grid every 30 units.
 * Touching a block ends the run. StartGame and StopGame bracket each run, and StopGame destroys
 * every spawned object and writes totals and the record to PlayerPrefs. Button handlers switch
 * between the menu, settings, statistics, pause and game-over canvases. A coroutine started from
 * Start ticks once a second to show frames counted in Update, the clock, and a saved
 * day/hour/minute/second timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;

public class Game : MonoBehaviour {

    /// <summary>
    /// Set by OnClickPause and cleared by OnClickPauseDalee or OnClickPauseMenu; while it is true,
    /// Jump does nothing.
    /// </summary>
    public bool pause = false;

    [SerializeField]
    public float speed = 20f;

    [SerializeField]
    private float jumpForce = 18f;

    /// <summary>
    /// Result of CheckGround, copied into mogyjump at the end of each Update.
    /// </summary>
    private bool isGrounded;

    public GameObject block;

    public GameObject TimeText;

    public GameObject bonusx2;

    public GameObject maincube;

    public GameObject maincamera;

    public GameObject CanvasMenu;

    public GameObject CanvasGameOver;

    public GameObject CanvasAvtor;

    public GameObject CanvasStat;

    public GameObject CanvasSettings;

    public GameObject CanvasControl;

    public GameObject CanvasPause;

    public GameObject CanvasErorr;

    /// <summary>
    /// True only between StartGame and StopGame; Update accepts Fire1 jumps only while it is set.
    /// </summary>
    bool GameControl;

    public Text ScoreText;

    public Text BonusText;

    public Text RecordText;

    public Text FPSText;

    public Text TimePanel;

    public Text EndScoreText;

    public Text FPSButtonShow;

    public Text MouseSpeedShow;

    public Slider Muzika;

    public Slider MouseSpeed;

    public Text StatRecord;

    public Text StatGame;

    public Text StatVsegoScore;

    public Text StatTime;

    public Text StatHelpProject;

    public Text NoShowReklama;

    public Text FloatingCameraText;

    public Text ErorrText;

    Collider2D[] colliders;

    /// <summary>
    /// Generation grid of 5 rows (height 0 at the floor up to 4) by 10 columns. A value of 1 places
    /// a block, and a 2 in the top row places a bonus.
    /// </summary>
    int[,] map = new int[5, 10];

    public int score = 0;

    /// <summary>
    /// Ground jump allowed. Update refreshes it after handling input, so Jump sees the previous
    /// frame's value.
    /// </summary>
    public bool mogyjump = true;

    /// <summary>
    /// The single mid-air jump. Jump spends it in the air, and CheckGround restores it whenever
    /// ground is found.
    /// </summary>
    public bool vtpij = true;

    /// <summary>
    /// Chunk counter: passing x = 30 * distance builds the chunk that starts at 30 * (distance +
    /// 1), so one chunk always lies ahead.
    /// </summary>
    public int distance = 1;

    /// <summary>
    /// Score step counter: passing x = 5 * scoredistance awards points and moves the threshold 5
    /// units further.
    /// </summary>
    public int scoredistance = 1;

    /// <summary>
    /// Frames counted since the last FPScount, which shows this count and resets it once a second.
    /// </summary>
    public int sek = 0;

    public int randbonus;

    public void StopGame()
    {
        // Adds this run's score to the lifetime total.
        PlayerPrefs.SetInt("StatVsegoScore", PlayerPrefs.GetInt("StatVsegoScore", 0) + score);
        TimeText.SetActive(false);
        GameControl = false;
        CanvasControl.SetActive(false);
        // Puts the cube and camera back at the start, with the camera 2 units ahead of the cube
        // and 2 units above it.
        maincube.transform.position = new Vector3(-22, 3f, 0);
        maincamera.transform.position = new Vector3(-20, 5.0f, -10f);
        speed = 0;
        CanvasGameOver.SetActive(true);
        // Destroys every block and bonus so the next StartGame builds on an empty level.
        AllRemoveGround();
        // RecordScore reads 0 when absent, so any positive first score becomes a record; on a new
        // record the separate record line is cleared.
        if (PlayerPrefs.GetInt("RecordScore") < score)
        {
            EndScoreText.text = "Новый Рекорд: " + score.ToString();
            PlayerPrefs.SetInt("RecordScore", score);
            RecordText.text = string.Empty;
        }
        else
        {
            EndScoreText.text = "Ваш Результат: " + score.ToString();
            RecordText.text = "Ваш Рекорд: " + PlayerPrefs.GetInt("RecordScore").ToString();
        }
        PlayerPrefs.SetInt("StatGame", PlayerPrefs.GetInt("StatGame", 0) + 1);
        // Counts the increment just made, so an ad is shown after every fifth finished game, but
        // only if one is loaded at that moment.
        if(PlayerPrefs.GetInt("StatGame", 0) % 5 == 0)
        {
            if (Advertisement.IsReady())
            {
                Advertisement.Show();
            }
        }
        
    }

    private void FixedUpdate() { 
        // Runs every physics step; the camera-speed slider is also saved to PlayerPrefs on every
        // step.
        RemoveGround();
        MouseSpeedShow.text = MouseSpeed.value.ToString();
        PlayerPrefs.SetFloat("CameraSpeed", MouseSpeed.value);
        
    }

    // Update is called once per frame
    void Update()
    {
        // With the floating camera on, the view widens with height, e.g. y = 9 gives
        // orthographicSize 9 / 2 + 1.5 = 6.
        if(maincube.transform.position.y > 7f)
        {
            if(PlayerPrefs.GetString("FloatingCamera", "no") == "yes")
            {
                maincamera.GetComponent<Camera>().orthographicSize = maincube.transform.position.y / 2 + 1.5f;
            }
        }
        // Если нажали на кнопку
        if (Input.GetButtonDown("Fire1") && GameControl == true)
        {
            Debug.Log("Fire1 Нажата!");
            Jump();
        }
        // Lerp toward a point 1 unit ahead with t = deltaTime * speed moves the cube that many
        // units per frame, e.g. speed 4 and deltaTime 0.02 give 0.08; Lerp clamps t at 1.
        maincube.transform.position = Vector3.Lerp(maincube.transform.position, maincube.transform.position + new Vector3(1, 0, 0), Time.deltaTime * speed);
        // Eases the camera toward a point 6 units ahead of the cube at the saved CameraSpeed rate;
        // a rate of 0 leaves the camera still.
        maincamera.transform.position = Vector3.Lerp(maincamera.transform.position, new Vector3(maincube.transform.position.x + 6, maincube.transform.position.y, -10f), Time.deltaTime * PlayerPrefs.GetFloat("CameraSpeed"));
        sek++;
        // At most one step per frame: from scoredistance 1, passing x = 5 gives step 2 and +20,
        // and passing x = 10 gives step 3 and +30.
        if (maincube.transform.position.x > 5 * scoredistance)
        {
            scoredistance++;
            score = score + scoredistance * 10;
            ScoreText.text = score.ToString();
        }
        // Each boundary raises speed by 0.1 and builds the next chunk from a freshly generated
        // grid.
        if(maincube.transform.position.x > 30 * distance)
        {
            speed = speed + 0.1f;
            distance++;
            GenerateMap();
            ConstructMap(distance);
        }
        CheckGround();
        if (!isGrounded)
        {

            mogyjump = false;

        }
        else
        {
            mogyjump = true;
        }
    }

    /// <summary>
    /// Counts colliders within 1.5 units of this component's own object; more than two counts as
    /// grounded and also restores the mid-air jump.
    /// </summary>
    private void CheckGround()
    {
        colliders = Physics2D.OverlapCircleAll(transform.position, 1.5f);
        if (colliders.Length > 2)
        {
            isGrounded = true;
            vtpij = true;
        }
        else
        {
            isGrounded = false;
        }
    }

    /// <summary>
    /// Both branches apply the same upward impulse; the air branch runs only once before the cube
    /// lands again.
    /// </summary>
    public void Jump()
    {
        if (pause == false)
        {
            if (mogyjump == true)
            {
                maincube.GetComponent<Rigidbody2D>().AddForce(transform.up * jumpForce, ForceMode2D.Impulse);
            }
            else if (vtpij == true)
            {
                maincube.GetComponent<Rigidbody2D>().AddForce(transform.up * jumpForce, ForceMode2D.Impulse);
                vtpij = false;
            }
        }
    }

    /// <summary>
    /// Row 0 is always solid floor. A cell is a block with chance 1/2 in row 1, 1/10 in row 2, 1/30
    /// in row 3 and 1/40 in row 4, and row 4 holds a bonus marker (2) with chance 1/40.
    /// </summary>
    void GenerateMap()
    {
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 5; y++)
            {
                if (y == 0)
                {
                    map[y, x] = 1;
                }
                if (y == 1)
                {
                    map[y, x] = UnityEngine.Random.Range(0, 2);
                }
                if (y == 2)
                {
                    map[y, x] = UnityEngine.Random.Range(0, 10);
                }
                if (y == 3)
                {
                    map[y, x] = UnityEngine.Random.Range(0, 30);
                }
                if (y == 4)
                {
                    map[y, x] = UnityEngine.Random.Range(0, 40);
                }
            }
        }
    }


    /// <summary>
    /// Lays the grid out 3 units per column from x = distancegenerate * 30, so a chunk spans 30
    /// units. Each block sits at the height of its row.
    /// </summary>
    void ConstructMap(int distancegenerate)
    {
        for (int x = 0; x < 10; x++)
        {
            for (int y = 4; y >= 0; y--)
            {
                    if (map[y, x] == 1)
                    {
                        Vector3 pos = new Vector3(x * 3 + (distancegenerate * 30), y, 0);
                        // Inst instantiates at once; its one-second wait delays nothing else.
                        StartCoroutine(Inst(pos, block));
                    }
                    // A bonus marker in the top row spawns the bonus one unit lower, at height 3,
                    // instead of a block.
                    if (map[4, x] == 2 && y == 4 && map[4, x] != 1)
                    {
                        Vector3 pos = new Vector3(x * 3 + (distancegenerate * 30), y - 1, 0);
                        StartCoroutine(Inst(pos, bonusx2));
                    }

            }
        }
    }

    /// <summary>
    /// Builds chunks 0 and 1 from the same generated grid so the track covers x = 0 to 57 before
    /// the first boundary at 30.
    /// </summary>
    private void StartGame()
    {
        GenerateMap();
        ConstructMap(0);
        ConstructMap(1);
        speed = 4;
        score = 0;
        ScoreText.text = "0";
        GameControl = true;
        CanvasControl.SetActive(true);
        TimeText.SetActive(true);
    }

    void Start()
    {
        // Restores the camera speed and play timer and starts the once-a-second coroutine before
        // any ad setup.
        PPload();
        Debug.Log("Start");
        // Ads are initialized only when the NoADS key is not "yes".
        if (PlayerPrefs.GetString("NoADS") != "yes")
        {
            if (Advertisement.isSupported)
            {
                Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
            }
            else
            {
                Debug.Log("Платформа не поддерживает рекламу");
            }
        }

    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // A bonus is destroyed on pickup and grants one of three point amounts, each with chance
        // 1/3.
        if (other.tag == "bonusx2")
        {
            Debug.Log("Бонус Взят" + other);
            Destroy(other.gameObject);
            randbonus = UnityEngine.Random.Range(0, 3);
            if(randbonus == 0)
            {
                StartCoroutine(BonusX2());
            }
            if (randbonus == 1)
            {
                StartCoroutine(BonusX15());
            }
            if (randbonus == 2)
            {
                StartCoroutine(BonusX05());
            }

        }
        // Touching any block ends the run, whatever side it is hit from.
        if (other.tag == "GroundCube")
        {
            StopGame();
            Debug.Log("Конец игры" + other);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {

    }

    void OnTriggerStay2D(Collider2D other)
    {

    }



    /// <summary>
    /// Adds 2000 only when the score is already nonzero, so a bonus taken before the first score
    /// step gives nothing. The message clears after 5 seconds.
    /// </summary>
    IEnumerator BonusX2()
    {
        Debug.Log("BonusX2()");
        BonusText.text = " + 2000 Очков!";
        if (score != 0)
        {
            score = score + 2000;
        }
        ScoreText.text = score.ToString();
        yield return new WaitForSeconds(5f);
        BonusText.text = string.Empty;
    }

    /// <summary>
    /// Same pattern as BonusX2, but for 1000 points.
    /// </summary>
    IEnumerator BonusX15()
    {
        Debug.Log("BonusX15()");
        BonusText.text = " + 1000 Очков!";
        if (score != 0)
        {
            score = score + 1000;
        }
        ScoreText.text = score.ToString();
        yield return new WaitForSeconds(5f);
        BonusText.text = string.Empty;
    }

    /// <summary>
    /// Same pattern as BonusX2, but for 500 points.
    /// </summary>
    IEnumerator BonusX05()
    {
        Debug.Log("BonusX05()");
        BonusText.text = " + 500 Очков!";
        if (score != 0)
        {
            score = score + 500;
        }
        ScoreText.text = score.ToString();
        yield return new WaitForSeconds(5f);
        BonusText.text = string.Empty;
    }

    IEnumerator Inst(Vector3 pos, GameObject prefab)
    {
        Instantiate(prefab, pos, Quaternion.identity);
        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Both start paths reset the chunk and score counters here because StartGame does not reset
    /// them.
    /// </summary>
    public void OnClickStartGame()
    {
        distance = 1;
        scoredistance = 1;
        CanvasMenu.SetActive(false);
        StartGame();
    }

    public void OnClickReplayGame()
    {
        distance = 1;
        scoredistance = 1;
        CanvasGameOver.SetActive(false);
        StartGame();
    }

    public void OnClickExit()
    {
        Application.Quit();
    }

    public void OnClickSettings()
    {
        CanvasMenu.SetActive(false);
        CanvasSettings.SetActive(true);
    }

    /// <summary>
    /// Refreshes the floating-camera label from PlayerPrefs when the player returns to the menu.
    /// </summary>
    public void OnClickSettingsExit()
    {
        CanvasSettings.SetActive(false);
        CanvasMenu.SetActive(true);
        if(PlayerPrefs.GetString("FloatingCamera", "no") == "no")
        {
            FloatingCameraText.text = "OFF";
        }
        else
        {
            FloatingCameraText.text = "ON";
        }
    }

    public void OnClickStat()
    {
        CanvasMenu.SetActive(false);
        CanvasStat.SetActive(true);
        StatRecord.text = PlayerPrefs.GetInt("RecordScore").ToString();
        StatGame.text = PlayerPrefs.GetInt("StatGame", 0).ToString();
        StatVsegoScore.text = PlayerPrefs.GetInt("StatVsegoScore", 0).ToString();
        StatHelpProject.text = PlayerPrefs.GetInt("StatHelpProject", 0).ToString();

        bool den1 = false;
        bool hour1 = false;
        bool min1 = false;
        bool sec1 = false;

        int GameTime = 0;

        // Zero parts are skipped, which leaves the sum unchanged. For example, 1d 2h 3m 4s gives 4
        // + 180 + 7200 + 86400 = 93784 seconds, saved as GameTime for the online statistics.
        if(den == 0)
        {
            den1 = true;
        }
        if (hour == 0)
        {
            hour1 = true;
        }
        if (min == 0)
        {
            min1 = true;
        }
        if (sec == 0)
        {
            sec1 = true;
        }

        if (sec1 != true)
        {
            GameTime = GameTime + sec;
        }
        if (min1 != true)
        {
            GameTime = GameTime + (min * 60);
        }
        if (hour1 != true)
        {
            GameTime = GameTime + ((hour * 60) * 60);
        }
        if (den1 != true)
        {
            GameTime = GameTime + (((den * 24) * 60) * 60);
        }
        Debug.Log("Debag" + sec + " " + min + " " + hour + " " + den);
        PlayerPrefs.SetInt("GameTime", GameTime);

        Debug.Log("Debag" + PlayerPrefs.GetInt("GameTime"));
    }

    public void OnClickReklama()
    {
        if (Advertisement.IsReady())
        {
            Advertisement.Show();
            // Each ad shown from this button adds one to the help counter.
            PlayerPrefs.SetInt("StatHelpProject", PlayerPrefs.GetInt("StatHelpProject", 0) + 1);
            NoShowReklama.text = string.Empty;
        }
        else
        {
            NoShowReklama.text = "Реклама еще не загрузилась, пожалуйста, повторите действие чуть позже. Спасибо вам за поддержку!!";
        }
    }

    public void OnClickStatMenu()
    {
        CanvasStat.SetActive(false);
        CanvasMenu.SetActive(true);
    }

    public void OnClickAvtor()
    {
        CanvasMenu.SetActive(false);
        CanvasAvtor.SetActive(true);
    }

    public void OnClickAvtorMenu()
    {
        CanvasAvtor.SetActive(false);
        CanvasMenu.SetActive(true);
    }

    public void OnClickGameOverMenu()
    {
        CanvasGameOver.SetActive(false);
        CanvasMenu.SetActive(true);
    }

    public void OnClickVK()
    {
        Application.OpenURL("http://vk.com/midabex");
    }

    public void OnClickPlayMarket()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.MidaBex.RunCubeRun");
    }

    public void OnClickFPSSetting()
    {
        // A missing key is not "yes", so the first press turns the FPS display on.
        if (PlayerPrefs.GetString("FPSSHOW") == "yes")
        {
            PlayerPrefs.SetString("FPSSHOW", "no");
            FPSButtonShow.text = "OFF";
        }
        else
        {
            PlayerPrefs.SetString("FPSSHOW", "yes");
            FPSButtonShow.text = "ON";
        }
    }

    public float pausespeed = 0;

    public void OnClickPause()
    {
        if (pause == false)
        {
            // Pushes the cube down with an impulse the size of a jump, then stores speed for
            // OnClickPauseDalee to restore. Pressing again while paused does nothing.
            maincube.GetComponent<Rigidbody2D>().AddForce(transform.up * -1 * jumpForce, ForceMode2D.Impulse);
            pausespeed = speed;
            speed = 0;
            pause = true;
            CanvasPause.SetActive(true);
        }
    }

    public void OnClickPauseDalee()
    {
        speed = pausespeed;
        pause = false;
        CanvasPause.SetActive(false);
    }


    /// <summary>
    /// Ends the run through StopGame, which also counts the game and may show an ad, then replaces
    /// the game-over screen with the menu.
    /// </summary>
    public void OnClickPauseMenu()
    {
        pause = false;
        CanvasPause.SetActive(false);
        StopGame();
        CanvasGameOver.SetActive(false);
        CanvasMenu.SetActive(true);
    }


    public void OnClickPauseExit()
    {
        // Only the record is saved here; the game count and lifetime total are left unchanged.
        if (PlayerPrefs.GetInt("RecordScore") < score)
        {
            PlayerPrefs.SetInt("RecordScore", score);
        }
        Application.Quit();
    }

    public void OnClickFloatingCamera()
    {
        if(PlayerPrefs.GetString("FloatingCamera", "no") == "no")
        {
            PlayerPrefs.SetString("FloatingCamera", "yes");
            FloatingCameraText.text = "ON";
        }
        else
        {
            PlayerPrefs.SetString("FloatingCamera", "no");
            FloatingCameraText.text = "OFF";
        }
    }

    /// <summary>
    /// Runs for the life of this component, including while menus are shown.
    /// </summary>
    IEnumerator RepeatingFunction()
    {
        while (true)
        {
            FPScount();
            TimeCount();
            yield return new WaitForSeconds(1);
        }
    }

    void FPScount()
    {
        System.DateTime time = System.DateTime.Now;
        if (PlayerPrefs.GetString("FPSSHOW") == "yes")
        {
            FPSText.text = "FPS: " + sek.ToString();
        }
        else
        {
            FPSText.text = string.Empty;
        }
        // Zero-pads the hour and minute when either is 9 or less, e.g. 9:05 shows "09:05" and
        // 14:07 shows "14:07".
        if (time.Hour <= 9 || time.Minute <= 9)
        {
            if (time.Hour <= 9 && time.Minute <= 9)
            {
                TimePanel.text = "0" + time.Hour + ":0" + time.Minute;
            }
            else if (time.Hour <= 9)
            {
                TimePanel.text = "0" + time.Hour + ":" + time.Minute;
            }
            else if (time.Minute <= 9)
            {
                TimePanel.text = time.Hour + ":0" + time.Minute;
            }
        }
        else
        {
            TimePanel.text = time.Hour + ":" + time.Minute;
        }
        // Resetting here makes sek the number of frames drawn in the past second.
        sek = 0;
    }

    void TimeCount()
    {
        // Carries seconds into minutes, hours and days and saves each part so PPload can resume
        // the timer, e.g. 0d 23h 59m 59s ticks to 1d 0h 0m 0s.
        sec++;
        if (sec > 59)
        {
            sec = 0;
            min++;
            PlayerPrefs.SetInt("min", min);
        }
        if (min > 59)
        {
            min = 0;
            hour++;
            PlayerPrefs.SetInt("hour", hour);
        }
        if (hour > 23)
        {
            hour = 0;
            den++;
            PlayerPrefs.SetInt("den", den);
        }
        PlayerPrefs.SetInt("sec", sec);
        StatTime.text = den.ToString() + "d:" + hour.ToString() + "h:" + min.ToString() + "m:" + sec.ToString() + "s";
    }

    public int sec = 0;
    public int min = 0;
    public int hour = 0;
    public int den = 0;
    void PPload()
    {
        // CameraSpeed reads 0 when never saved, which keeps the camera still until the slider is
        // moved.
        MouseSpeed.value = PlayerPrefs.GetFloat("CameraSpeed", 0);
        hour = PlayerPrefs.GetInt("hour", 0);
        min = PlayerPrefs.GetInt("min", 0);
        sec = PlayerPrefs.GetInt("sec", 0);
        den = PlayerPrefs.GetInt("den", 0);
        StartCoroutine(RepeatingFunction());
    }

    GameObject[] gameObjects;


    void AllRemoveGround()
    {
        // Removes blocks and bonuses alike by tag, whatever their position.
        gameObjects = GameObject.FindGameObjectsWithTag("GroundCube");

        for (var i = 0; i < gameObjects.Length; i++)
        {
            Destroy(gameObjects[i]);
        }
        gameObjects = GameObject.FindGameObjectsWithTag("bonusx2");
        for (var i = 0; i < gameObjects.Length; i++)
        {
            Destroy(gameObjects[i]);
        }
    }

    void RemoveGround()
    {
        gameObjects = GameObject.FindGameObjectsWithTag("GroundCube");
        for (var i = 0; i < gameObjects.Length; i++)
        {
            // Blocks more than 30 units behind the cube are destroyed. Bonuses are left until
            // StopGame.
            if (gameObjects[i].transform.position.x < maincube.transform.position.x - 30)
            {
                Destroy(gameObjects[i]);
            }
        }
    }



}

/*
 * xUnit tests drive a whole offline Scene through the same text commands as the example, then
 * check screen activity, texts, PlayerPrefs and the stubs' counters. Engine, Input, Time,
 * Application and PlayerPrefs are static, so tests must not run in parallel, and the constructor
 * wipes them before each test. Scenes load with realTime off, so a Wait of several seconds only
 * costs the work of its frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Движок общий: каждый тест начинает с пустого мира и пустых PlayerPrefs.
public class GameTests
{
    public GameTests() { Engine.Clear(); PlayerPrefs.DeleteAll(); }

    /// <summary>
    /// Null URL means no internet, so the network script stays idle.
    /// </summary>
    internal static Scene Load(string url = null) => new Scene(url) { realTime = false };

    internal static string Text(Scene s, string name) => s.objects[name].GetComponent<Text>().text;

    internal static bool Active(Scene s, string name) => s.objects[name].activeSelf;

    /// <summary>
    /// Sets the score and then touches the nearest ground block; the tests below expect this to end
    /// the run and show CanvasGameOver.
    /// </summary>
    static void GameOver(Scene s, int score)
    {
        s.game.score = score;
        s.Do("hit GroundCube");
    }

    [Fact]
    public void StartUpResetsStatsOfOldVersionAndLoadsSettings()
    {
        // An older GameVer with a stored record: after Load the record is 0, while sec survives
        // and shows as 6s from the stored 5.
        PlayerPrefs.SetString("GameVer", "1.06");
        PlayerPrefs.SetInt("RecordScore", 900);
        PlayerPrefs.SetFloat("CameraSpeed", 2.5f);
        PlayerPrefs.SetInt("sec", 5);
        var s = Load();
        Assert.Equal(0, PlayerPrefs.GetInt("RecordScore"));
        Assert.Equal(2.5f, s.objects["MouseSpeed"].GetComponent<Slider>().value);
        Assert.Matches(@"^\d\d:\d\d$", Text(s, "TimePanel"));
        Assert.Equal("0d:0h:0m:6s", Text(s, "StatTime"));
        // The ad is ready because no NoADS key is stored.
        Assert.True(Advertisement.IsReady());

        PlayerPrefs.SetInt("RecordScore", 900);
        // PlayerPrefs are not cleared here, so the second Load sees the version the first one
        // stored and keeps the record 900.
        Engine.Clear();
        Load();
        Assert.Equal(900, PlayerPrefs.GetInt("RecordScore"));
    }

    [Fact]
    public void RunBuildsChunksScoresAndRemovesBlocksBehind()
    {
        var s = Load();
        // The slider is set before the run; starting a game must save its value 3 as CameraSpeed.
        s.Do("set MouseSpeed 3");
        s.Do("OnClickStartGame");
        Assert.True(Active(s, "CanvasControl"));
        Assert.False(Active(s, "CanvasMenu"));
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("GroundCube"));
        // 20 s is 1200 frames. The speed is expected to go from 4 at the start to 4.1.
        s.Wait(20);
        Assert.True(s.game.score > 0);
        Assert.Equal(s.game.score.ToString(), Text(s, "ScoreText"));
        Assert.Equal(4.1f, s.game.speed, 3);
        var blocks = GameObject.FindGameObjectsWithTag("GroundCube");
        // Ground is built ahead to x ≥ 60, and every block more than 31 units behind the cube is
        // gone.
        Assert.Contains(blocks, b => b.transform.position.x >= 60);
        Assert.All(blocks, b => Assert.True(b.transform.position.x > s.cube.transform.position.x - 31));
        Assert.Equal(3f, PlayerPrefs.GetFloat("CameraSpeed"));
    }

    [Fact]
    public void JumpOnceMoreInTheAirAlwaysOnGroundNeverInPause()
    {
        var s = Load();
        var body = s.cube.GetComponent<Rigidbody2D>();
        s.Do("OnClickStartGame");
        // Six frames into the run. In the stub, velocity is the sum of all impulses with no
        // gravity, so these checks compare totals.
        s.Wait(0.1f);
        s.Do("fire");
        s.Do("Jump");
        s.Do("fire");
        Assert.Equal(18f, body.velocity.y);

        // Two blocks one unit under the cube give it ground to stand on after one frame, when the
        // clones are live.
        var under = s.cube.transform.position + new Vector3(0, -1, 0);
        Object.Instantiate(s.objects["block"], under, Quaternion.identity);
        Object.Instantiate(s.objects["block"], under + new Vector3(1, 0, 0), Quaternion.identity);
        s.Wait(1 / 60f);
        s.Do("fire");
        s.Do("fire");
        Assert.Equal(54f, body.velocity.y);

        // While paused, Jump is still called directly; the expected total drops from 54 to 36.
        s.Do("OnClickPause");
        s.Do("Jump");
        Assert.Equal(36f, body.velocity.y);
    }

    [Fact]
    public void BonusGivesEachOfThreeAmountsAndItsMessageClears()
    {
        var s = Load();
        s.Do("OnClickStartGame");
        s.game.score = 10;
        var seen = new HashSet<string>();
        // The amount is random, so the test tries up to 300 bonuses until it has seen all three.
        for (var i = 0; i < 300 && seen.Count < 3; i++)
        {
            var bonus = Object.Instantiate(s.objects["bonusx2"], s.cube.transform.position, Quaternion.identity);
            var before = s.game.score;
            s.Do("hit bonusx2");
            Assert.DoesNotContain(bonus, GameObject.FindGameObjectsWithTag("bonusx2"));
            // The message shows exactly the points that were added.
            Assert.Equal(" + " + (s.game.score - before) + " Очков!", Text(s, "BonusText"));
            seen.Add(Text(s, "BonusText"));
        }
        Assert.Equal(new[] { " + 1000 Очков!", " + 2000 Очков!", " + 500 Очков!" }, seen.OrderBy(t => t));
        // The message is expected to clear within 5.1 s.
        s.Wait(5.1f);
        Assert.Equal(string.Empty, Text(s, "BonusText"));
    }

    [Fact]
    public void GameOverCountsGamesShowsRecordOrResultAndAdsEveryFifthGame()
    {
        var s = Load();
        s.Do("OnClickStartGame");
        s.Wait(1);
        // The first result, 300, is the record. The run's blocks are removed and the cube is back
        // at x = −22.
        GameOver(s, 300);
        Assert.True(Active(s, "CanvasGameOver"));
        Assert.Equal("Новый Рекорд: 300", Text(s, "EndScoreText"));
        Assert.Equal(string.Empty, Text(s, "RecordText"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("GroundCube"));
        Assert.Equal(-22f, s.cube.transform.position.x);
        // Games 2 to 5 score 100 each: no ad until the fifth game over, and then exactly one. The
        // total is 300 + 4 × 100 = 700.
        for (var game = 2; game <= 5; game++)
        {
            Assert.Equal(0, Advertisement.shown);
            s.Do("OnClickReplayGame");
            GameOver(s, 100);
        }
        Assert.Equal("Ваш Результат: 100", Text(s, "EndScoreText"));
        Assert.Equal("Ваш Рекорд: 300", Text(s, "RecordText"));
        Assert.Equal(1, Advertisement.shown);
        Assert.Equal(5, PlayerPrefs.GetInt("StatGame"));
        Assert.Equal(700, PlayerPrefs.GetInt("StatVsegoScore"));
        s.Do("OnClickGameOverMenu");
        Assert.True(Active(s, "CanvasMenu"));
        Assert.False(Active(s, "CanvasGameOver"));
    }

    [Fact]
    public void PauseStopsResumesAndLeavesToMenuOrExit()
    {
        var s = Load();
        s.Do("OnClickStartGame");
        s.Do("OnClickPause");
        // CanvasPause is not in the layout; Fill created it from a script field.
        Assert.True(Active(s, "CanvasPause"));
        var x = s.cube.transform.position.x;
        s.Wait(1);
        Assert.Equal(x, s.cube.transform.position.x);
        s.Do("OnClickPauseDalee");
        Assert.False(Active(s, "CanvasPause"));
        Assert.Equal(4f, s.game.speed);

        s.game.score = 250;
        s.Do("OnClickPause");
        s.Do("OnClickPauseMenu");
        Assert.True(Active(s, "CanvasMenu"));
        Assert.False(Active(s, "CanvasGameOver") || Active(s, "CanvasPause"));
        // Leaving to the menu from pause saves 250 as the record.
        Assert.Equal(250, PlayerPrefs.GetInt("RecordScore"));

        s.Do("OnClickStartGame");
        s.game.score = 900;
        s.Do("OnClickPause");
        s.Do("OnClickPauseExit");
        Assert.Equal(900, PlayerPrefs.GetInt("RecordScore"));
        Assert.True(Application.quit);
    }

    [Fact]
    public void SettingsToggleFpsAndFloatingCamera()
    {
        var s = Load();
        s.Do("OnClickSettings");
        Assert.True(Active(s, "CanvasSettings"));
        s.Do("OnClickFPSSetting");
        Assert.Equal("ON", Text(s, "FPSButtonShow"));
        s.Do("set MouseSpeed 7");
        s.Wait(1.1f);
        Assert.Matches(@"^FPS: \d+$", Text(s, "FPSText"));
        Assert.Equal("7", Text(s, "MouseSpeedShow"));
        s.Do("OnClickFPSSetting");
        s.Wait(1);
        Assert.Equal(string.Empty, Text(s, "FPSText"));

        s.Do("OnClickFloatingCamera");
        s.Do("OnClickSettingsExit");
        Assert.True(Active(s, "CanvasMenu"));
        Assert.Equal("ON", Text(s, "FloatingCameraText"));
        s.cube.transform.position = new Vector3(-22, 9, 0);
        s.Wait(1 / 60f);
        // With the floating camera on, a cube at y = 9 gives orthographicSize 6.
        Assert.Equal(6f, s.objects["maincamera"].GetComponent<Camera>().orthographicSize);
    }

    [Fact]
    public void StatisticsShowTotalsAndSaveGameTime()
    {
        // GameVer 1.07 keeps the stored time, which is 86400 + 2 × 3600 + 59 × 60 + 58 = 97198 s.
        // About two seconds of play later, GameTime must be 97201.
        PlayerPrefs.SetString("GameVer", "1.07");
        PlayerPrefs.SetInt("sec", 58);
        PlayerPrefs.SetInt("min", 59);
        PlayerPrefs.SetInt("hour", 2);
        PlayerPrefs.SetInt("den", 1);
        var s = Load();
        s.Do("OnClickStartGame");
        s.Wait(2.1f);
        GameOver(s, 300);
        s.Do("OnClickGameOverMenu");
        s.Do("OnClickStat");
        Assert.True(Active(s, "CanvasStat"));
        Assert.Equal(new[] { "300", "1", "300", "0", "1d:3h:0m:1s" },
            new[] { "StatRecord", "StatGame", "StatVsegoScore", "StatHelpProject", "StatTime" }.Select(n => Text(s, n)));
        Assert.Equal(1 + 3 * 3600 + 86400, PlayerPrefs.GetInt("GameTime"));
        s.Do("OnClickStatMenu");
        Assert.True(Active(s, "CanvasMenu"));
    }

    [Fact]
    public void SupportShowsAdWhenReadyElseMessage()
    {
        var s = Load();
        s.Do("OnClickReklama");
        // The ad is shown and counted once.
        Assert.Equal(1, Advertisement.shown);
        Assert.Equal(1, PlayerPrefs.GetInt("StatHelpProject"));

        Engine.Clear();
        // In the advertisement stub, NoADS "yes" keeps the ad from being ready.
        PlayerPrefs.SetString("NoADS", "yes");
        s = Load();
        s.Do("OnClickReklama");
        Assert.Equal(0, Advertisement.shown);
        Assert.StartsWith("Реклама еще не загрузилась", Text(s, "NoShowReklama"));
    }

    [Fact]
    public void AuthorScreenLinksAndExit()
    {
        var s = Load();
        s.Do("OnClickAvtor");
        Assert.True(Active(s, "CanvasAvtor"));
        s.Do("OnClickAvtorMenu");
        Assert.True(Active(s, "CanvasMenu"));
        Assert.False(Active(s, "CanvasAvtor"));
        s.Do("OnClickVK");
        s.Do("OnClickPlayMarket");
        // The stub records each opened URL.
        Assert.Equal(2, Application.openedUrls.Count);
        s.Do("OnClickExit");
        Assert.True(Application.quit);
    }
}

/*
 * Plays the game end to end through typed input commands and checks the printed screen,
 * PlayerPrefs and game state. Menu wipes the preferences, seeds the given integer prefs, resets
 * the time scale and the ad stub's flag, loads scene 0 and runs one frame; Game then clicks Start
 * and waits 3 seconds so that a level is running. Play swaps Console.Out for a StringWriter, so
 * everything the commands print comes back as text for the asserts, including the lines from the
 * ad and vibration stubs. Parallel runs are turned off because every test shares static state:
 * PlayerPrefs, Time.timeScale, the active scene and ADManager._instance.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of the game, played through the start's scenes with typed commands, each from clean
/// preferences, and the rules they rest on.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Runs Program.Register once, before the first test of the class uses the engine.
    /// </summary>
    static JobTests() => Program.Register();

    private static void Menu(params (string key, int value)[] prefs)
    {
        // Deleting everything first means that only the pairs passed in are set, so no test sees
        // another test's levels, ammo or name.
        PlayerPrefs.DeleteAll();
        foreach (var (key, value) in prefs)
        {
            PlayerPrefs.SetInt(key, value);
        }
        // The time scale is reset because pausing sets it to 0, as PauseStopsTimeResumeAndHomeGoOn
        // checks.
        Time.timeScale = 1;
        // The stub's showInsert sets isshow, and nothing in the stub clears it, so it is reset
        // here by hand.
        ADManager._instance.isshow = false;
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    private static void Game(params (string key, int value)[] prefs)
    {
        Menu(prefs);
        Play("click Start", "wait 3");
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    private static string Play(params string[] commands)
    {
        // Console.Out is restored after the loop, so output from later code goes back to the real
        // console.
        var output = new StringWriter();
        var standard = Console.Out;
        Console.SetOut(output);
        foreach (var command in commands)
        {
            Engine.Command(command);
        }
        Console.SetOut(standard);
        return output.ToString();
    }

    /// <summary>
    /// These are screen points given as "x y" to drag and up. Center wins round 1 in one throw,
    /// LeftEdge scores 50, RightSide gives a narrow win after a miss, and Miss scores nothing.
    /// </summary>
    private const string Miss = "900 200", Center = "640 425", LeftEdge = "606 430", RightSide = "660 425";

    /// <summary>Press on the loaded ball, drag to the target and release, then wait.</summary>
    private static string Throw(string target, string wait) =>
        Play("down 640 257", "drag " + target, "up " + target, "wait " + wait, "screen");

    [Fact]
    public void MenuSavesNameLoadsGameAndShowsInterstitial()
    {
        Menu();
        // The interstitial appears between 4.4 and 4.6 seconds after the menu loads.
        Assert.DoesNotContain("ad:", Play("wait 4.4"));
        Assert.Contains("ad: interstitial", Play("wait 0.2"));
        Assert.Contains("slider Loading", Play("click Start", "screen"));
        // Clicking Start with no saved name stores this default name.
        Assert.Equal("玩家", PlayerPrefs.GetString("PlayerName"));
        Play("wait 0.2");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Theory]
    [InlineData(1, "Env0", 100, 1)]
    [InlineData(5, "Env1", 300, 7)]
    [InlineData(10, "Env3", 250, 10)]
    [InlineData(12, "Env0", 100, 10)]
    public void LevelStartsWithItsEnvironmentBuildingAndTurn(int level, string env, int maxScore, int stars)
    {
        Game(("CurrentLevel", level));
        var gm = GameManager.Instance;
        var screen = Play("screen");
        Assert.Equal(env, gm.CurrentEnv.name);
        // The digit at index 3 of "EnvN" sets the fog. For Env3 that gives 0.01 × (3 + 1) = 0.04.
        Assert.Equal(0.01f * (env[3] - '0' + 1), RenderSettings.fogDensity, 4);
        Assert.Contains($"text PlayerPoints: 0/{maxScore}", screen);
        Assert.Contains($"text Level: {level}", screen);
        Assert.Contains("的回合", screen);
        Assert.Equal(stars, gm.GetNubStarsToUnlock());
    }

    [Fact]
    public void AmmoCardsLoadSavedCountsAndSelectOnlyWithAmmo()
    {
        Game(("FireBall", 2));
        var screen = Play("screen");
        // The saved FireBall count of 2 shows on card #3, and card #2 starts at 0.
        Assert.Contains("text Count#3: 2", screen);
        Assert.Contains("text Count#2: 0", screen);
        Assert.Contains("FireBall(Clone) at (640, 257)", Play("click Card(Clone)#3", "screen"));
        var empty = Play("click Card(Clone)#2", "screen");
        // Selecting a card with no ammo offers the video and keeps the FireBall loaded.
        Assert.Contains("button Watch", empty);
        Assert.Contains("FireBall(Clone) at (640, 257)", empty);
    }

    [Fact]
    public void PlayerShotSpendsAmmoAndFallsBackToFirstCard()
    {
        Game(("FireBall", 1));
        Play("click Card(Clone)#3", "down 640 257", "drag 640 425");
        Assert.Contains("Marker(Clone) at (640, 425)", Play("screen"));
        // The pattern allows an optional "#digit" after Ball(Clone), so a numbered clone also
        // matches.
        Assert.Matches(@"object Ball\(Clone\)(#\d)? at \(640, 257\)", Play("up 640 425", "wait 2", "screen"));
        // The one saved FireBall is spent by the shot.
        Assert.Equal(0, PlayerPrefs.GetInt("FireBall"));
    }

    [Fact]
    public void ComputerThrowsOnItsTurnAndHitsTheBuilding()
    {
        Game();
        Assert.Contains("敌方的回合", Throw(Miss, "4"));
        Play("wait 7");
        // After the miss and the computer's turn, the active player is the opponent, and it has
        // scored on the building.
        Assert.Equal("敌方", GameManager.Instance.activePlayer.GetName());
        Assert.True(GameManager.Instance.activePlayer.GetScore > 0);
    }

    [Fact]
    public void HitScoresForThrowerPassesTurnAndShowsHalfBarHint()
    {
        Game();
        var hit = Throw(LeftEdge, "2.6");
        Assert.Contains("vibrate", hit);
        // The hit prints the vibration stub's line and adds 50 points for the thrower.
        Assert.Contains("text PlayerAdd: +50", hit);
        Assert.Contains("text Message: 玩家的回合", hit);
        var later = Play("wait 2.4", "screen");
        Assert.Contains("text Message: 敌方的回合", later);
        Assert.Contains("text PlayerPoints: 50/100", later);
        Assert.Contains("text HintText: 我们一方领先，加油", later);
    }

    [Fact]
    public void RoundWonByLastHitSavesLevelFliesStarsAndPaysRewards()
    {
        Game();
        var end = Throw(Center, "10");
        // Integer division gives 100 + 100 / 7 = 100 + 14 = 114.
        Assert.Equal(100 + 100 / 7, GameManager.Instance.activePlayer.GetScore);
        Assert.Contains("text Winner: 玩家 获胜!", end);
        Assert.Contains("image Star3: 1", end);
        // The reward card shows +4, and the same 4 are saved under MultiBall.
        Assert.Contains("text Count#5: +4", end);
        Assert.Contains("text StarsCount: 0/1", end);
        // CurrentLevel is saved as 2 as soon as the round is won, before Next is clicked.
        Assert.Equal(2, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal(4, PlayerPrefs.GetInt("MultiBall"));
        Assert.Contains("text Level: 2", Play("click Next", "wait 0.1", "screen"));
    }

    [Fact]
    public void NarrowWinEarnsOneStar()
    {
        Game();
        // A scoreless first throw passes the turn, so the win needs a second throw.
        Throw(Miss, "12");
        var end = Throw(RightSide, "12");
        Assert.Contains("text Winner: 玩家 获胜!", end);
        Assert.Contains("image Star1: 1", end);
        // With a narrow win only the first star is shown.
        Assert.DoesNotContain("image Star2", end);
    }

    [Fact]
    public void RoundLostShowsLosePanelAndRetryKeepsLevel()
    {
        Game();
        Throw(Miss, "12");
        var end = Throw(Miss, "16");
        Assert.Contains("text Winner: 敌方 获胜!", end);
        Assert.Contains("button Retry", end);
        Assert.DoesNotContain("button Next", end);
        Assert.Contains("text Level: 1", Play("click Retry", "wait 0.1", "screen"));
        // The default of 1 lets this pass when the key was never written.
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentLevel", 1));
    }

    [Fact]
    public void PauseStopsTimeResumeAndHomeGoOn()
    {
        Game();
        var paused = Play("click Pause", "screen");
        Assert.Equal(0, Time.timeScale);
        Assert.DoesNotContain("text Message", paused);
        // The interstitial is still printed during the wait while timeScale is 0.
        Assert.Contains("ad: interstitial", Play("wait 1.1"));
        Assert.Contains("text Message", Play("click Resume", "screen"));
        Assert.Equal(1, Time.timeScale);
        Play("click Pause", "click Home", "wait 0.1");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void HintShowsAtStartAndEveryThirtySecondsOfPlay()
    {
        Game();
        Assert.Contains("text HintText", Play("screen"));
        // After Close, no hint is shown at 55 seconds. A new one appears by 61 seconds, together
        // with an interstitial.
        Assert.DoesNotContain("text HintText", Play("click Close", "wait 55", "screen"));
        var hint = Play("wait 6", "screen");
        Assert.Contains("text HintText: 攻击建筑", hint);
        Assert.Contains("ad: interstitial", hint);
    }

    [Fact]
    public void WatchedVideoAddsOneOfEachBonusBall()
    {
        Game();
        // The ADManager stub always reports the video as watched, so the done path runs at once.
        var watched = Play("click Card(Clone)#2", "click Watch", "screen");
        Assert.DoesNotContain("button Watch", watched);
        Assert.Contains("text Count#4: 1", watched);
        Assert.Equal(1, PlayerPrefs.GetInt("MultiBall"));
        Assert.Equal(1, PlayerPrefs.GetInt("FireBall"));
        Assert.Equal(1, PlayerPrefs.GetInt("CowBall"));
    }

    [Fact]
    public void SettingsSwitchSoundAndVibrationAndRenameFromThreeCharacters()
    {
        Game();
        Play("click Sound", "click Vibration");
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("Sound"));
        // With vibration switched off, a hit prints no "vibrate" line.
        Assert.DoesNotContain("vibrate", Throw(Center, "5"));
        // A two-character name is rejected, so the saved name stays the default.
        Play("type NewName ab", "click Rename");
        Assert.Equal("玩家", PlayerPrefs.GetString("PlayerName"));
        Assert.Contains("text PlayerName: Bob", Play("type NewName Bob", "click Rename", "screen"));
        Assert.Equal("Bob", PlayerPrefs.GetString("PlayerName"));
    }

    [Fact]
    public void LinksOpenPrivacyAndCredits()
    {
        Menu();
        var opened = Play("click Privacy", "click Credits");
        Assert.Contains("open https://www.studio.example/privacy-policy-castle-smashers", opened);
        Assert.Contains("open https://www.studio.example" + Environment.NewLine, opened);
    }

    [Fact]
    public void ComputerBallIsDrawnByRunningDropChance()
    {
        // Game is needed so that GameDB.Instance exists.
        Game();
        var db = GameDB.Instance;
        // These values check both sides of each boundary: 69 still gives Ball, 70 gives MultiBall,
        // 99 gives CowBall, and 100 gives Ball again.
        Assert.Equal("Ball", db.GetBulletForDrop(69).name);
        Assert.Equal("MultiBall", db.GetBulletForDrop(70).name);
        Assert.Equal("CowBall", db.GetBulletForDrop(99).name);
        Assert.Equal("Ball", db.GetBulletForDrop(100).name);
    }
}

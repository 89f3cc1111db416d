using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BossTests
{
    [Fact]
    public void BoarFightStartsAfterTheZoomAndItsDeathOpensTheNextZone()
    {
        Play.Start("Game");
        StageManager stages = ReachBossRoom();
        GameObject boss = Play.Find<BoarBossController>().gameObject;
        Vector3 bossStart = boss.transform.position;
        Camera camera = Camera.main;

        Assert.Equal(Vector3.zero, Play.Find<BossRoomController>().transform.position);
        Assert.Equal(new Vector3(0f, -5f, 0f), Play.Player.transform.position);
        Assert.False(FightActive(boss));

        Play.Hold("w", 0.4f);

        for (int i = 0; i < 100 && !FightActive(boss); i++)
        {
            Assert.Equal(bossStart, boss.transform.position);
            Play.Frames(1);
        }

        Assert.True(FightActive(boss));
        Assert.Equal(7.5f, camera.orthographicSize);
        Assert.Equal(Part("BossCamPoint").position.x, camera.transform.position.x);
        Assert.Equal(Part("BossCamPoint").position.y, camera.transform.position.y);
        Assert.Equal(7.5f / 4f, camera.transform.GetChild(0).localScale.x, 3);

        boss.GetComponent<Health>().TakeDamage(5);
        Play.Hold("w", 1f);
        AudioSource music = Play.Find<MusicManager>().GetComponent<AudioSource>();
        Assert.Equal("boss theme", music.clip.name);
        Assert.True(music.isPlaying);

        Play.Click();
        Play.Frames(5);
        Assert.True(boss == null);

        RewardCatalog catalog = (RewardCatalog)Field(Play.Find<RewardSpawner>(), "catalog");
        Transform rewardPoint = Part("RewardPoint");
        Assert.Equal(1, rewardPoint.childCount);
        RewardEntry reward = catalog.rewards.Find(e => e.prefab.name + "(Clone)" == rewardPoint.GetChild(0).name);
        Assert.Equal(2, reward.tier);

        StagePortal portal = Play.Find<StagePortal>();
        Assert.Equal(Part("PortalPoint").position, portal.transform.position);

        Play.Hold("s", 0.5f);
        Play.Press('e');
        Play.Seconds(1.2f);

        Assert.Equal(2, stages.CurrentZone);
        Assert.Equal(1, stages.CurrentStage);
        Assert.Equal(4f, camera.orthographicSize);
        Assert.Equal(1f, camera.transform.GetChild(0).localScale.x, 3);
    }

    [Fact]
    public void BoarStopsShortOfWallsStunnedAndHurtsOncePerCharge()
    {
        Play.Start("Game");
        ReachBossRoom();
        GameObject boss = Play.Find<BoarBossController>().gameObject;
        Health player = Play.Player.GetComponent<Health>();
        StartFight(boss);

        Play.Player.transform.position = new Vector3(8f, 5.6f, 0f);
        Vector3 last = boss.transform.position;
        int still = 0;
        bool charged = false;

        for (int i = 0; i < 200 && !(charged && still == 2); i++)
        {
            Play.Frames(1);
            Vector3 now = boss.transform.position;
            Assert.True(now.y + 0.9f <= 6f && now.x + 0.9f <= 10f);
            charged |= now != last;
            still = now == last ? still + 1 : 0;
            last = now;
        }

        Assert.True(charged);
        Assert.InRange(6f - last.y, 0.9f, 1.1f);
        Play.Seconds(1.9f);
        Assert.Equal(last, boss.transform.position);
        Play.Seconds(0.4f);
        Assert.NotEqual(last, boss.transform.position);
        Assert.Equal(3, player.CurrentHealth);

        Play.Player.transform.position = boss.transform.position + new Vector3(0f, -3f, 0f);

        for (int i = 0; i < 200 && player.CurrentHealth == 3; i++)
            Play.Frames(1);

        Assert.Equal(2, player.CurrentHealth);
        Play.Seconds(1f);
        Assert.Equal(2, player.CurrentHealth);
    }

    [Fact]
    public void MantisClosesInToItsGapAndSlashesThePlayer()
    {
        StartInZone(2);
        ReachBossRoom();
        GameObject boss = Play.Find<MantisBossController>().gameObject;
        Health player = Play.Player.GetComponent<Health>();
        StartFight(boss);

        Vector3 start = boss.transform.position;
        Vector3 last = start;
        int still = 0;

        for (int i = 0; i < 300 && !(last != start && still == 3); i++)
        {
            Play.Frames(1);
            still = boss.transform.position == last ? still + 1 : 0;
            last = boss.transform.position;
        }

        float gap = Vector3.Distance(last, Play.Player.transform.position) - 0.9f - 0.35f;
        Assert.InRange(gap, 1.8f, 1.95f);
        Assert.Equal(3, player.CurrentHealth);

        for (int i = 0; i < 100 && player.CurrentHealth == 3; i++)
            Play.Frames(1);

        Assert.Equal(2, player.CurrentHealth);
        Assert.Equal(last, boss.transform.position);

        // Every slash, the final one of more than half a turn too, swings forward past the idle
        // angle and never round the back.
        List<float> angles = new List<float>();
        for (int i = 0; i < 150 && player.CurrentHealth > 0; i++)
        {
            Play.Frames(1);
            angles.Add(Part("LeftBlade").localEulerAngles.z);
            angles.Add(Part("RightBlade").localEulerAngles.z);
        }

        Assert.Contains(angles, angle => Mathf.Abs(angle - 235f) < 1f);
        Assert.DoesNotContain(angles, angle => angle > 130f && angle < 230f);
    }

    [Fact]
    public void SecondTriggerEntryDoesNotStartTheFightAgain()
    {
        Play.Start("Game");
        ReachBossRoom();
        StartFight(Play.Find<BoarBossController>().gameObject);

        Play.Hold("s", 0.2f);
        float outside = Play.Player.transform.position.y;
        Play.Hold("w", 0.4f);

        Assert.True(outside < -3.35f);
        Assert.InRange(Play.Player.transform.position.y - outside, 1.7f, 2f);
        Assert.Equal("boss theme", Play.Find<MusicManager>().GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void ZoneThreeBossLeavesTheHumanInstructionThatWinsTheRun()
    {
        StartInZone(3);
        ReachBossRoom();
        GameObject boss = Play.Find<BoarBossController>().gameObject;
        StartFight(boss);

        boss.GetComponent<Health>().TakeDamage(6);
        Play.Frames(3);

        Transform rewardPoint = Part("RewardPoint");
        Assert.Equal(1, rewardPoint.childCount);
        Assert.Equal("HumanInstruction(Clone)", rewardPoint.GetChild(0).name);
        Assert.Null(Play.Find<StagePortal>());

        Play.Hold("w", 1f);
        Play.Press('e');
        Play.Button("Accept");

        Assert.NotNull(Part("VictoryPanel"));
        Assert.Equal(1, PlayerPrefs.GetInt("CHECKPOINT_ZONE", 0));
    }

    private static void StartInZone(int zone)
    {
        Play.Start("Game");
        PlayerPrefs.SetInt("CHECKPOINT_ZONE", zone);
        Play.Load("Game");
        Assert.Equal(zone, Play.Find<StageManager>().CurrentZone);
    }

    private static StageManager ReachBossRoom()
    {
        StageManager stages = Play.Find<StageManager>();

        for (int i = 0; i < 4; i++)
        {
            stages.GoToNextStage();
            Play.Seconds(1f);
        }

        Assert.Equal(5, stages.CurrentStage);
        return stages;
    }

    private static void StartFight(GameObject boss)
    {
        Play.Hold("w", 0.4f);

        for (int i = 0; i < 100 && !FightActive(boss); i++)
            Play.Frames(1);

        Assert.True(FightActive(boss));
    }

    private static bool FightActive(GameObject boss)
    {
        foreach (MonoBehaviour behaviour in boss.GetComponents<MonoBehaviour>())
        {
            if (behaviour is IBossFightController)
                return (bool)Field(behaviour, "fightActive");
        }

        return false;
    }

    private static object Field(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    private static Transform Part(string name)
    {
        foreach (Transform part in Play.FindAll<Transform>())
        {
            if (part.name == name)
                return part;
        }

        return null;
    }
}

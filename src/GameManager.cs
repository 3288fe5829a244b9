/*
 * Runs one level of a turn-based shooting match between the player and an enemy side. Start reads
 * the saved level, LoadLevel turns on an environment and a building picked from child transforms,
 * and Init sets all score bars to the buildings' total, picks who shoots first and starts the
 * WinCheck coroutine. Turns then alternate through SwitchTurn, which Init hooks to
 * BombTrigger.Exploded. WinCheck polls until every building reports destroyed, then gives a
 * final-hit bonus, decides the winner, saves progress and shows the result. Physics is stepped by
 * hand in FixedUpdate only while IsPhysics is set, and Update runs the ad and hint timers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Seconds of unscaled time until Update shows an interstitial; shipjili, tishichuang1 and
	/// puase set it to 1, and zero or below means idle. Unscaled time keeps it counting while puase
	/// holds Time.timeScale at 0.
	/// </summary>
	float insertTimeCount;
	public Shoot Shooter { get { return shoot; } }
	
	public int CurrentLevel { get; private set; }
	public bool IsWinner { get; private set; }
	public Enviroment CurrentEnv { get; private set; }
	public bool IsPlaying { get; private set; }
	public bool IsPhysics { get; private set; }
	[SerializeField] private Building testBuilding;
	[SerializeField] private Enviroment testEnv;
	[SerializeField] private Light light;
	[SerializeField] private Shoot shoot;
	[SerializeField] private Color yourColor;
	[SerializeField] private Color enemyColor;
	[SerializeField] private List<Building> buildings;
	[SerializeField] private PlayerScore player;
	[SerializeField] private PlayerScore enemy;
	[SerializeField] private PlayerScore topScore;
	[SerializeField] private TextMeshProUGUI toplevel;
	[SerializeField] private TextMeshProUGUI winsText;
	[SerializeField] private TextMeshProUGUI topNextLevel;
	[SerializeField] private Victory win;
	[SerializeField] private GameObject loading;
	[SerializeField] private GameObject confetti;
	[SerializeField] private Transform buildingSpawn;
	[SerializeField] private Transform envSpawn;
	[SerializeField] private TextMeshProUGUI message;
	[SerializeField] private Image img;
	[SerializeField] private AudioClip winSound;
	[SerializeField] private AudioClip loseLose;
	[SerializeField] private AudioClip start;
	[SerializeField] private AudioClip turnChange;
	public AudioSource audio;

	public PlayerScore activePlayer;
	private int _maxScore;
	public GameObject tishichuang;
	public bool isshow1;
	public GameObject shipinchuang;
	public bool isjili;
	public bool isjiesuan;
	public static GameManager Instance;

    private void Awake()
	{
		// The first GameManager becomes Instance; a later one queues its GameObject for
		// destruction but still runs the rest of Awake this frame.
		if(!Instance)
		{
			Instance = this;
		}else{
			Destroy(gameObject);
		}
		
		loading.SetActive(true);
		// Replaces any serialized list, so only what LoadBuilding adds is counted in Init and
		// WinCheck.
		buildings = new List<Building>();
		Application.targetFrameRate = 60;
		// Invoke finds the method by name, so renaming showad silently stops this call.
		Invoke("showad", 1.5f);
	}
	public void shipjili()
    {
		shipinchuang.SetActive(true);
		insertTimeCount = 1;
	}
	public void kanship()
    {
		// The first callback runs after the video and grants one of each named bullet; no second
		// callback is given.
		ADManager._instance.showVideo(
			() =>
			{
				shipinchuang.SetActive(false);
				BulletSelector.Instance.AddBullet("MultiBall", 1);
				BulletSelector.Instance.AddBullet("FireBall", 1);
				BulletSelector.Instance.AddBullet("CowBall", 1);
				isjili= true;
			},
			null);
    }
	public void rstart()
    {
		SceneManager.LoadScene(0);
		// Time.timeScale is global and survives the scene load, so it is reset here in case puase
		// or WinCheck changed it.
		Time.timeScale = 1;
    }
	public void showad()
    {
		ADManager._instance.showInsert();
    }

	/// <summary>
	/// Level 1 needs 1 star, levels below 10 need 7, and level 10 and above need 10.
	/// </summary>
	public int GetNubStarsToUnlock(){
		if(CurrentLevel == 1)
			return 1;
		if(CurrentLevel < 10)
			return 7;
		return 10;
	}
	
	/// <summary>
	/// Counts down on scaled time, so it stops while paused; each time it runs out, Update shows
	/// hint 3 and restarts it at 30.
	/// </summary>
	public float gametime=30;
	public void tishichuang1(int n)
    {
		// Cases 1 and 2 share isshow1, so only the first of them to arrive is ever shown by this
		// instance; case 3 shows every time. The text goes into the Text component on the first
		// child of tishichuang.
		switch (n)
		{
			case 1:
				if(!isshow1)
				{
					tishichuang.SetActive(true);
					tishichuang.transform.GetChild(0).GetComponent<Text>().text = "敌人处于领先地位，加油.";
					isshow1 = true;
				}
				break;
			case 2:
				if (!isshow1)
				{
					tishichuang.SetActive(true);
					tishichuang.transform.GetChild(0).GetComponent<Text>().text = "我们一方领先，加油";
					isshow1 = true;
				}
				break;
			case 3:
				tishichuang.SetActive(true);
				tishichuang.transform.GetChild(0).GetComponent<Text>().text = "攻击建筑脆弱的地方会\n引起坍塌，可获得大量分数";
				break;
		}
		
		// Any value of n, even one that matches no case, starts the one-second countdown to an
		// interstitial.
		insertTimeCount = 1;
    }
	
	public void back()
    {
		Time.timeScale = 1;
    }
	public void puase()
    {
		Time.timeScale = 0;
		insertTimeCount = 1;
	}

	private void Start()
	{
		
		
		// Defaults to level 1 when nothing is saved; WinCheck stores the next level after a win.
		CurrentLevel = PlayerPrefs.GetInt("CurrentLevel", 1);
		// LoadLevel has to come first because Init sums maxScore over the buildings that
		// LoadBuilding adds.
		LoadLevel();
		Init();
		audio.PlayOneShot(start);
		tishichuang.SetActive(true);

	}

	public void LoadNext() {
		ReloadScene();
	}

	private void Init()
	{
		// Assigning rather than adding makes SwitchTurn the only Exploded handler; OnDestroy
		// removes it again.
		BombTrigger.Exploded = SwitchTurn;
		
		message.text = string.Format("关卡 {0}", CurrentLevel);
		var color = Color.gray;
		message.color = color;
		message.transform.localScale = Vector3.zero;
		message.transform.DOScale(Vector3.one, 0.3f).OnComplete(delegate {
			message.DOColor(new Color(color.r, color.g, color.b, 0), 0.7f);
		});
		
		// The buildings' total is the maximum of all three bars and the base of WinCheck's
		// final-hit bonus.
		_maxScore = 0;
		foreach(var b in buildings)
			_maxScore += b.maxScore;
		player.SetScore(_maxScore);
		player.SetName(PlayerPrefs.GetString("PlayerName", "玩家"));
		enemy.SetScore(_maxScore);
		enemy.SetName("敌方");
		topScore.SetScore(_maxScore);
		toplevel.text = CurrentLevel.ToString();
		topNextLevel.text = (CurrentLevel + 1).ToString();
		
		// On level 1 the player always shoots first; on other levels the player starts with a 70%
		// chance.
		shoot.interactable = CurrentLevel == 1 || Random.value < 0.7;
		
		shoot.Init(shoot.interactable);
		StartCoroutine(WinCheck());
		loading.SetActive(false);
	}

	private void LoadLevel()
	{
		LoadEnviroment();
		LoadBuilding();
		LogLevelStartedEvent(CurrentLevel);
	}
	
	private void LoadEnviroment()
	{
		if(testEnv) {
			CurrentEnv = testEnv;
		} else {
			// Three consecutive levels share an environment, wrapping over the children of
			// envSpawn; with 4 children, levels 1–2 use child 0, levels 3–5 use child 1, and level
			// 12 wraps back to child 0.
			int id = (CurrentLevel / 3) % envSpawn.childCount;
			CurrentEnv = envSpawn.GetChild(id).GetComponent<Enviroment>();
		}
		CurrentEnv.gameObject.SetActive(true);
		CurrentEnv.SetFog();
		light.intensity = CurrentEnv.lightValue;
	}

	private void LoadBuilding()
	{
		if(testBuilding) {
			buildings.Add(testBuilding);
			return;
		}
		int id = GetNextLeveId();
		var building = buildingSpawn.GetChild(id).GetComponent<Building>();
		building.SetEnvMaterial(CurrentEnv.GetEnvMaterials());
		building.gameObject.SetActive(true);
		buildings.Add(building);
	}

	/// <summary>
	/// Shuffles the list 0..n-1 once for each full pass already made through the n buildings, after
	/// Extentions.ResetRandom, then takes position (level mod n) − 1, with −1 wrapping to n − 1.
	/// With n = 5, level 1 takes position 0 unshuffled, level 5 takes position 4, and level 6 takes
	/// position 0 of a list shuffled once.
	/// </summary>
	private int GetNextLeveId()
	{
		var levelsIds = new List<int>();
		for(int i = 0; i < buildingSpawn.childCount; i++)
			levelsIds.Add(i);
		int shuffleCount = (CurrentLevel - 1) / buildingSpawn.childCount;		
		Extentions.ResetRandom();
		for(int i = 0; i < shuffleCount; i++)
			levelsIds.Shuffle();
		int next = CurrentLevel % buildingSpawn.childCount - 1 < 0 ? buildingSpawn.childCount - 1 : CurrentLevel % buildingSpawn.childCount - 1;
		return levelsIds[next];
	}
    private void Update()
    {
		if (insertTimeCount > 0)
		{
			insertTimeCount -= Time.unscaledDeltaTime;
			if (insertTimeCount <= 0)
			{
				showad();
				print("===================");
			}


		}
		if (gametime > 0)
        {
			gametime -= Time.deltaTime;
			if(gametime <= 0)
            {
				tishichuang1(3);
				gametime = 30;
			}
        }
    }

    public Dictionary<Bullet, int> GetRewards()
	{
		var result = new Dictionary<Bullet, int>();
		// Random.Range with ints excludes its upper bound, so these give 2–4, 1–2 and 0–1; level 1
		// always gives 4, 2 and 1.
		result.Add(GameDB.Instance.bullets[1], CurrentLevel == 1 ? 4 : Random.Range(2, 5));
		result.Add(GameDB.Instance.bullets[2], CurrentLevel == 1 ? 2 : Random.Range(1, 3));
		result.Add(GameDB.Instance.bullets[3], CurrentLevel == 1 ? 1 : Random.Range(0, 2));
		return result;
	}

	public Bullet GertRandomBullet()
	{
		// Picks from 0–100: 0–55 gives bullet 1 (56 of 101), 56–84 gives bullet 2 (29), and 85–100
		// gives bullet 3 (16).
		int id = Random.Range(0, 101);
		int idBullet = 1;
		if(id > 55 && id < 85) {
			idBullet = 2;
		} else if(id >= 85) {
			idBullet = 3;
		}
		return GameDB.Instance.bullets[idBullet];
	}

	private IEnumerator WinCheck()
	{	
		bool finished = false;
		yield return new WaitForSeconds(1f);
		// SwitchTurn later keeps activePlayer as the side that fired, so the final bonus below
		// goes to the side whose shot ended the level.
		activePlayer = shoot.interactable ? player : enemy;
		IsPlaying = true;
		IsPhysics = true;
		message.text = activePlayer.GetName() + "的回合";
		if(shoot.interactable) {
			audio.PlayOneShot(turnChange);
		}
		var color = shoot.interactable ? yourColor : enemyColor;
		message.color = color;
		message.transform.localScale = Vector3.zero;
		message.transform.DOScale(Vector3.one, 0.3f).OnComplete(delegate {
			message.DOColor(new Color(color.r, color.g, color.b, 0), 1f);
		});
		img.DOColor(color, 0.5f).OnComplete(delegate {
			img.DOColor(new Color(color.r, color.g, color.b, 0.3f), 1f);
		});
		// Checks every half second; with no buildings the loop ends after its first wait.
		while(!finished) {
			yield return new WaitForSeconds(0.5f);
			finished = true;
			foreach(var building in buildings) {
				if(!building.IsDestroyed) {
					finished = false;
					break;
				}
			}
		}
		IsPlaying = false;
		// The bonus is a seventh of the total, truncated; a total of 700 gives 100.
		activePlayer.AddScore(_maxScore / 7, string.Format("+ 最后一次命中加{0} ", _maxScore / 7));
		// A tie counts as a win for the player.
		IsWinner = player.GetScore >= enemy.GetScore;
		string winner = IsWinner ? player.GetName() : enemy.GetName();
		winsText.text = winner + " 获胜!";
		message.text = IsWinner ? "胜利" : "失败";
		isjiesuan = true;
		var endColor = IsWinner ? yourColor : enemyColor;
		message.DOPause();
		message.color = endColor;
		message.transform.localScale = Vector3.zero;
		message.transform.DOScale(Vector3.one * 1.5f, 0.3f).OnComplete(delegate {
			message.color = endColor;
			message.transform.DOPause();
			message.DOPause();
		});
		yield return new WaitForSeconds(0.7f);
		if(IsWinner) {
			audio.PlayOneShot(winSound);
			yield return new WaitForSeconds(0.1f);
			confetti.SetActive(IsWinner);
			if(!testBuilding) {
				PlayerPrefs.SetInt("CurrentLevel", CurrentLevel + 1);
			}
		} 

			// WaitForSeconds uses scaled time, so the value of shoot.time stretches or shortens
			// the next pause.
			Time.timeScale = shoot.time;
				yield return new WaitForSeconds(0.7f);
				if (IsWinner)
				{
					// An enemy score of 0 is treated as 1 to avoid dividing by zero; integer
					// division then gives stars, for example 900 against 400 gives 2 and 1300
					// against 400 is clamped to 3.
					int enemyScore = enemy.GetScore <= 0 ? 1 : enemy.GetScore;
					int star = Mathf.Clamp(player.GetScore / enemyScore, 1, 3);
					
					win.Win(star);
					LogLevelCompleteEvent(CurrentLevel);
				}
				else
				{
					audio.PlayOneShot(loseLose);
					win.Lose();
					LogLevelFailedEvent(CurrentLevel);
				}
		// Stops the manual physics stepping in FixedUpdate once the result is shown.
		IsPhysics = false;
	}

	public void ShowLoadingScreen() {
		loading.SetActive(true);
	}
	
	public void ReloadScene() {
		Time.timeScale = 1;
		ShowLoadingScreen();
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}

	private void SwitchTurn()
	{
		// Records the side that just fired before the delayed coroutine flips the turn.
		activePlayer = shoot.interactable ? player : enemy;
		StartCoroutine(SwitchDelayedTurn());
	}

	private IEnumerator SwitchDelayedTurn() {
		yield return new WaitForSeconds(0.5f);
		
		// If WinCheck ended play during the half-second wait, the turn does not flip.
		if(!IsPlaying) {
			yield break;
		}
		shoot.interactable = !shoot.interactable;

		
		string n = shoot.interactable ? player.GetName() : enemy.GetName();
		message.text = n + "的回合";
		var color = shoot.interactable ? yourColor : enemyColor;
		message.color = color;
		message.transform.localScale = Vector3.zero;
		message.transform.DOScale(Vector3.one, 0.3f).OnComplete(delegate {
			message.DOColor(new Color(color.r, color.g, color.b, 0), 1f);
		});
		img.DOColor(color, 0.5f).OnComplete(delegate {
			img.DOColor(new Color(color.r, color.g, color.b, 0.3f), 1f);
		});

		if(shoot.interactable) {
			audio.PlayOneShot(turnChange);
		} 
		
	}
	private void FixedUpdate() {
		
		if(!IsPhysics) 
			return;
		// Physics advances only through this call, once per fixed step while IsPhysics is set.
		Physics.Simulate(Time.fixedDeltaTime);
	}
	void OnDestroy()
	{
		BombTrigger.Exploded -= SwitchTurn;
	}

	public void HideWin()
	{
		message.gameObject.SetActive(false);
	}

	public void ShowWin()
	{
		message.gameObject.SetActive(true);
	}

    public void LogLevelStartedEvent(int levelNumber)
    {
        var eventArgs = new Dictionary<string, object>();
        eventArgs["LevelNumber"] = levelNumber;
    }

    public void LogLevelFailedEvent(int levelNumber)
    {
        var eventArgs = new Dictionary<string, object>();
        eventArgs["LevelNumber"] = levelNumber;
    }

    public void LogLevelCompleteEvent(int levelNumber)
    {
        var eventArgs = new Dictionary<string, object>();
        eventArgs["LevelNumber"] = levelNumber;
    }
}

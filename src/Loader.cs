/*
 * Start screen that shows the name panel and schedules an interstitial after 4.5 seconds, or 1.5
 * seconds when ADManager's isshow is set. The button saves a fixed player name and starts loading
 * the "Game" scene asynchronously, and Update copies the load progress into the slider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class Loader : MonoBehaviour
{
    private AsyncOperation loadingOp;
    public TMP_InputField playerName;
    public TextMeshProUGUI error;
    public Color errorColor;
    public Slider slider;

    private void Awake()
    {
        Application.targetFrameRate = 60;
    }

    void Start()
    {
        
		playerName.transform.parent.gameObject.SetActive(true);
		slider.gameObject.SetActive(false);
        if (!ADManager._instance.isshow)
        {
            Invoke("showad", 4.5f);
        }
		else
        {
			Invoke("showad", 1.5f);
		}

    }
    public void showad()
    {
        ADManager._instance.showInsert();
    }
    public void OnButtonPressed() {
        PlayerPrefs.SetString("PlayerName", "玩家");
        StartCoroutine(LoadGame());
    }

    private IEnumerator LoadGame() {
        slider.value = slider.minValue;
        slider.gameObject.SetActive(true);
		playerName.transform.parent.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        // Update waits for loadingOp to be set here before it reads progress.
        loadingOp = Application.LoadLevelAsync("Game");
    }

	private void Update()
	{
        if(loadingOp == null)
            return;
		slider.value = loadingOp.progress;
	}
}

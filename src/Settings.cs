/*
 * Singleton that keeps the sound and vibration toggles in PlayerPrefs. A toggle that is on means
 * the feature is off, so IsSound and IsVibro return the inverse and volume is 0 while the sound
 * toggle is on. ChangeName rejects names shorter than three characters by flashing the error text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;

public class Settings : MonoBehaviour {
	public static Settings Instance;
	public bool IsSound { get { return !soundToggle.isOn; } }
	public bool IsVibro { get { return !vibroToggle.isOn; } }
	
	[SerializeField] private Toggle soundToggle;
	[SerializeField] private Toggle vibroToggle;
	[SerializeField] private TMP_InputField newName;
	[SerializeField] private TextMeshProUGUI error;
	[SerializeField] private Color errorColor;
	[SerializeField] private PlayerScore playerScore;

	void Awake()
	{
		if(!Instance) {
			Instance = this;
		} else {
			Destroy(gameObject);
		}

		// The saved states are restored before the listeners are added, so restoring them neither
		// saves again nor changes the volume twice.
		soundToggle.isOn = PlayerPrefs.GetInt("Sound", 0) == 1;
		vibroToggle.isOn = PlayerPrefs.GetInt("Vibro", 0) == 1;
		
		AudioListener.volume = soundToggle.isOn ? 0 : 1;
		
		soundToggle.onValueChanged.AddListener(SwitchSound);
		vibroToggle.onValueChanged.AddListener(SwitchVibro);
	}

	void Start()
	{
		Vibration.Init();
	}
    
    private void SwitchSound(bool isOn)
    {
        AudioListener.volume = isOn ? 0 : 1;
        PlayerPrefs.SetInt("Sound", (isOn ? 1 : 0));
    }

    private void SwitchVibro(bool isOn)
    {
        PlayerPrefs.SetInt("Vibro", (isOn ? 1 : 0));
    }

    public void ChangeName()
	{
		// The error text appears at once and then fades out over 3 seconds; the score label and
		// the saved name are left unchanged.
		if(newName.text.Length < 3) {
			error.DOColor(errorColor, 0.1f).OnComplete(delegate{
				error.DOColor(new Color(errorColor.r, errorColor.g, errorColor.b, 0), 3f);
			});
			return;
		}
		playerScore.SetName(newName.text);
		PlayerPrefs.SetString("PlayerName", newName.text);
	}
}

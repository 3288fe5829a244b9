/*
 * Shows one side's score as a slider with text and animates each gain. AddScore raises
 * currentScore at once but only queues the amount in scoreAdd; the ScoreUpdate coroutine waits 0.7
 * seconds and then drains scoreAdd into the slider. Gains are also passed on to topScore when it
 * is set. Update calls GameManager.tishichuang1 with issl once the bar reaches half, unless the
 * result is already showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class PlayerScore : MonoBehaviour
{
    [SerializeField] private Slider score;
    [SerializeField] private PlayerScore topScore;
    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI scoreAddText;
    [SerializeField] private TextMeshProUGUI bonusText;
	[SerializeField] private float speed = 10f;

    private int currentScore;
    private float scoreAdd;
    private bool _tweening;
    private bool _tweeningBonus;
    private Camera _cam;
    [SerializeField] private Canvas _canvas;
    public bool isshow;
    public int issl;

    public int GetScore { get { return currentScore; } }

    void Start()
    {
        StartCoroutine(ScoreUpdate());
        _cam = Camera.main;
        // Moving the popup to the root lets its anchoredPosition be set in root canvas space.
        scoreAddText.transform.SetParent(transform.root);  
        _canvas = transform.root.GetComponent<Canvas>();
    }

    public void SetName(string _name)
    {
        name.text = _name;
    }

    public string GetName()
	{
        return name.text;
    }

    public void SetScore(int maxScore)
    {
        currentScore = 0;
        score.minValue = 0;
        score.value = 0;
        score.maxValue = maxScore;
        scoreText.text = string.Format("{0}/{1}", (int)score.value, (int)score.maxValue);
        scoreAddText.text = "";
        bonusText.text = "";
    }

    public void AddScore(int _score, string bonus = "")
    {
        scoreAdd += _score;
        currentScore += _score;
        // The shown amount is clamped to the room left on the bar; with max 1000, value 900 and
        // 250 pending it shows "+100".
        scoreAddText.text = scoreAdd > 0 ? string.Format("+{0}", Mathf.Clamp((int)scoreAdd, 0, (int)score.maxValue - (int)score.value)) : "";
        if(!_tweening) {
            scoreAddText.transform.DOPunchScale(Vector3.one*0.1f, 0.6f, 10, 1);
            _tweening = true;
            // The popup is placed only once per cycle, at the screen point of
            // BombTrigger.collisionPoint divided by the canvas scale factor.
            Vector3 anchor =  _cam.WorldToScreenPoint(BombTrigger.collisionPoint);
            scoreAddText.GetComponent<RectTransform>().anchoredPosition = anchor / _canvas.scaleFactor;
        }
        if(!string.IsNullOrEmpty(bonus) && !_tweeningBonus) {
            bonusText.transform.DOPunchScale(Vector3.one*0.1f, 0.6f, 10, 1);
            bonusText.text = bonus;
            _tweeningBonus = true;
        }
        if(topScore) {
            topScore.AddScore(_score);
        }
    }

    void Update()
    {
		// isshow limits this to a single call, and is set only after the call is made.
		if (score.value >= score.maxValue / 2 && !isshow)
		{
			if(GameManager.Instance.isjiesuan)
            {
				print("-----------------------");
				return;
            }
			GameManager.Instance.tishichuang1(issl);
			isshow = true;
		}
        
    }

	private IEnumerator ScoreUpdate()
	{
		while(true)
		{
			if(scoreAdd > 0) {
				yield return new WaitForSeconds(0.7f);
				_tweening = false;
				_tweeningBonus = false;
				scoreAddText.transform.localScale = Vector3.one;
				bonusText.transform.localScale = Vector3.one;
				bonusText.text = "";
			}
			while(scoreAdd > 0) {
				// The step is a fraction of the whole bar, so a full bar fills in about 1/speed
				// seconds; with max 1000 and speed 10, a 0.016 s frame adds 160. The last step may
				// overshoot, leaving scoreAdd below zero.
				float delta = Time.deltaTime * speed * score.maxValue;
				score.value += delta;
				scoreAdd -= delta;
				scoreAddText.text = scoreAdd > 0 ? string.Format("+{0}",  Mathf.Clamp((int)scoreAdd, 0, (int)score.maxValue - (int)score.value)) : "";
				scoreText.text = string.Format("{0}/{1}", (int)score.value, (int)score.maxValue);
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
}

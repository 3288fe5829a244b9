/*
 * Runs the turn-based catapult duel between the player and the computer. SetUpAim spawns a bullet
 * in a catapult holder along with an aim marker. Aim turns a screen point into a world target, an
 * impulse and a predicted path drawn on the bullet's LineRenderer, Fire asks the catapult to start
 * firing, and CatapultFire releases the held bullet with the stored impulse. The interactable flag
 * picks which side acts, and _aiHasShot and canShoot gate the turns. LoadBullet only shows a
 * display copy, so Fire does nothing until SetUpAim has created a bullet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using Dweiss;
using TMPro;
using UnityEngine.Serialization;

public class Shoot : MonoBehaviour
{
    /// <summary>
    /// Grid size the computer samples over the AIAim rectangle when it picks a target.
    /// </summary>
    [SerializeField] private int xSearch = 3, ySearch = 7;
    [SerializeField] private RectTransform AIAim;
    private Camera _cam;
    [SerializeField] private Catapult AIshooter;
    [SerializeField] private float AIAimSpeed;
    [SerializeField] private Canvas canvas;
    [SerializeField] private LayerMask building;
    [SerializeField] private Bullet playerBullet;
    [SerializeField] private Catapult playerShooter;
    [SerializeField] private AudioSource audio;
    public float time = 0.5f;

    private BombTrigger bulletObj;
    private GameObject _aim;
    private Vector3 _offset;
    private Rigidbody _rb;
    private Vector3 _forceApplied;
    private LineRenderer _lr;
    private Bullet bullet;
    public bool interactable;
    private bool canShoot;
    private bool _aiHasShot;

    [SerializeField] private TextMeshProUGUI dragToTapText;
    /// <summary>
    /// Because this is static, a dismissed hint stays dismissed for every Shoot instance for the
    /// rest of the run.
    /// </summary>
    private static bool dragToTap;

    public void CanShoot()
    {
        if (interactable)
        {
            canShoot = true;
        }
    }

    private void Awake()
    {
        _cam = Camera.main;
        // Sets the global time scale, which also scales Time.deltaTime in AIShoot and every scaled
        // tween.
        Time.timeScale = time;
    }

    public void Init(bool aiHasShot)
    {
        _aiHasShot = aiHasShot;
        LoadBullet(GameDB.Instance.bullets[0], AIshooter.ballHolder);
        if (!dragToTap)
        {
            dragToTapText.gameObject.SetActive(true);
            // Pulses the hint endlessly, and SetUpAim hides it on the first aim.
            dragToTapText.transform.DOScale(Vector3.one * 1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    private void Update()
    {
        if (!GameManager.Instance.IsPlaying) return;
        if (interactable)
        {
            // _aiHasShot is cleared by a player launch, so a new aim starts only after the computer
            // has shot in turn and CanShoot is called.
            if (Input.GetMouseButtonDown(0) && _aiHasShot && canShoot)
            {
                SetUpAim(Input.mousePosition, playerShooter.ballHolder, playerBullet);
                canShoot = false;
            }
            else if (Input.GetMouseButton(0))
            {
                // Holding the button re-aims every frame. Aim returns at once when no bullet has
                // been set up.
                Aim(Input.mousePosition, playerShooter);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                Aim(Input.mousePosition, playerShooter);
                Fire();
            }
            else if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began && _aiHasShot && canShoot)
                {
                    SetUpAim(Input.GetTouch(0).position, playerShooter.ballHolder, playerBullet);
                    canShoot = false;
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    Aim(Input.GetTouch(0).position, playerShooter);
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    Aim(Input.GetTouch(0).position, playerShooter);
                    Fire();
                }
            }
            else
            {
                return;
            }
        }
        else if (!_aiHasShot)
        {
            // The flag is set before the coroutine starts, so only one AIShoot runs per turn.
            _aiHasShot = true;
            StartCoroutine(AIShoot());
        }
    }

    public void CatapultFire()
    {
        // With no bullet set up, only a leftover aim marker is removed.
        if (bulletObj == null)
        {
            if (_aim)
            {
                Destroy(_aim);
            }

            return;
        }

        bulletObj.transform.parent = null;
        bulletObj.transform.position = interactable ? playerShooter.startShootPoint.position : AIshooter.startShootPoint.position;
        // Any component on the bullet with an Activate method is notified. Without one, the call
        // is ignored.
        bulletObj.gameObject.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
        _lr.positionCount = 0;
        _lr.enabled = false;
        // Dropping the reference makes the next Aim use the LineRenderer of a newly set up bullet.
        _lr = null;
        _rb.isKinematic = false;
        _rb.interpolation = RigidbodyInterpolation.Interpolate;
        _rb.AddForce(_forceApplied, ForceMode.Impulse);

        audio.clip = bullet.startSound;
        audio.Play();

        Destroy(_aim);
        bulletObj = null;
        if (interactable)
        {
            _aiHasShot = false;
            // A player launch hands the turn to the computer and spends one bullet, found by its
            // object name.
            BulletSelector.Instance.AddBullet(bullet.name, -1);
        }
    }

    private void Fire()
    {
        if (bulletObj)
        {
            if (interactable)
            {
                playerShooter.StartFire();
            }
            else
            {
                AIshooter.StartFire();
            }
        }
    }

    public void Reload(bool isPlayer)
    {
        if (isPlayer)
        {
            // Checks the bullet just fired. When it is spent, the first GameDB bullet is loaded
            // instead, while playerBullet keeps the card's choice.
            if (BulletSelector.Instance.CanShootThatBullet(bullet.bulletName))
            {
                LoadBullet(playerBullet, playerShooter.ballHolder);
            }
            else
            {
                LoadBullet(GameDB.Instance.bullets[0], playerShooter.ballHolder);
            }
        }
        else
        {
            LoadBullet(GameDB.Instance.bullets[0], AIshooter.ballHolder);
        }
    }

    private void Aim(Vector3 cursorPos, Catapult catapult, bool noOffset = false)
    {
        if (bulletObj == null)
        {
            return;
        }
        // Unless noOffset is set, the press offset is removed so the ray starts at the holder's
        // screen point, and then the whole screen position is scaled by aimSpeed. Example: offset
        // (10, 20), cursor (110, 220) and aimSpeed 1.5 give (150, 300).
        Ray ray = noOffset ? _cam.ScreenPointToRay(cursorPos) : _cam.ScreenPointToRay((cursorPos - _offset)*bullet.aimSpeed);
        // A ray that hits nothing leaves the marker, the impulse and the line unchanged.
        if (!Physics.Raycast(ray, out var hit)) return;
        _aim.transform.position = hit.point;
        _aim.transform.up = hit.normal;
        var distance = _aim.transform.position - catapult.startShootPoint.position;
        // The impulse is the gap to the target plus a fixed lift, times the bullet's force.
        // Example: gap (0, 0, 10), up 5 and force 2 give (0, 10, 20).
        _forceApplied = (Vector3.up * bullet.up + distance) * bullet.force;
        var pos = _rb.CalculateMovement(
            catapult.startShootPoint.position - bulletObj.transform.position,
            bullet.stepCount, 1, _forceApplied / _rb.mass);
        List<Vector3> list = new List<Vector3>();
        for (int i = 0; i < pos.Length; i++)
        {
            // Keeps only predicted points no farther from the launch point than the target, so the
            // drawn path ends near the marker.
            if (Vector3.SqrMagnitude(pos[i] - catapult.startShootPoint.position) <= distance.sqrMagnitude)
                list.Add(pos[i]);
        }
        _lr.positionCount = list.Count + 1;
        _lr.SetPosition(0, catapult.startShootPoint.position);
        for (int i = 0; i < list.Count; i++)
            _lr.SetPosition(i + 1, list[i]);
        _lr.enabled = true;
        var rotation = Quaternion.LookRotation(distance, Vector3.up);
        // Turns the catapult toward the target about the vertical axis only.
        catapult.transform.rotation = Quaternion.Euler(0, rotation.eulerAngles.y, 0);
    }

    private void SetUpAim(Vector3 cursorPos, Transform ballHolder, Bullet newBullet)
    {
        // The first aim by either side hides the hint for good.
        if (!dragToTap)
        {
            dragToTapText.gameObject.SetActive(false);
            dragToTap = true;
        }
        bullet = newBullet;
        // Removes the display copy placed by LoadBullet. Destroy takes effect at the end of the
        // frame.
        foreach (Transform child in ballHolder)
            Destroy(child.gameObject);
        if (_aim) Destroy(_aim);
        // Screen-space gap between the press and the holder, which Aim removes again.
        _offset = cursorPos - _cam.WorldToScreenPoint(ballHolder.position);
        bulletObj = Instantiate(bullet.bullet, ballHolder.position, ballHolder.rotation,
            ballHolder);
        _aim = Instantiate(bullet.aim, interactable ? ballHolder.position : cursorPos, Quaternion.identity);
        _aim.transform.position = ballHolder.position;
        _rb = bulletObj.GetComponent<Rigidbody>();
        _lr = bulletObj.GetComponent<LineRenderer>();
        _lr.enabled = false;
        // Kinematic keeps the bullet fixed in the holder until CatapultFire releases it.
        _rb.isKinematic = true;
        _rb.interpolation = RigidbodyInterpolation.None;
    }

    private IEnumerator AIShoot()
    {
        yield return new WaitUntil(() => GameManager.Instance.IsPlaying);
        // The computer starts from a random screen point between 40 and 60 percent across and
        // between 10 and 30 percent up.
        var startPos = new Vector3(Screen.width * Random.Range(0.4f, 0.6f), Screen.height * Random.Range(0.1f, 0.3f),
            0);
        // Integer Random.Range excludes its maximum, so the value passed is from 0 to 100.
        SetUpAim(startPos, AIshooter.ballHolder, GameDB.Instance.GetBulletForDrop(Random.Range(0, 101)));
        yield return new WaitUntil(() => GameManager.Instance.IsPlaying);
        yield return new WaitForSeconds(Random.Range(0.2f, 0.4f));
        var aim = GetTargetPoint();
        Vector3 detour = new Vector3(Random.value, Random.value, 0);
        float aiming = 0f;
        // The first pass heads to a point shifted right and up from the target by at most 5
        // percent of the screen width.
        var firstPoint = aim + detour * (Screen.width * Random.Range(0.01f, 0.05f));
        // This pass stops at 0.8, so the marker never fully reaches the shifted point, and each
        // step waits while the game is not playing.
        while (aiming < 0.8f)
        {
            aiming += Time.deltaTime * AIAimSpeed;
            Aim(Vector3.Lerp(startPos, firstPoint, aiming), AIshooter, true);
            yield return null;
            yield return new WaitUntil(() => GameManager.Instance.IsPlaying);
        }

        aiming = 0f;
        // The second pass starts wherever the marker actually landed, converted back to screen
        // space.
        var startPoint = _cam.WorldToScreenPoint(_aim.transform.position);
        while (aiming < 1f)
        {
            aiming += Time.deltaTime * AIAimSpeed;
            Aim(Vector3.Lerp(startPoint, aim, aiming), AIshooter, true);
            yield return null;
            yield return new WaitUntil(() => GameManager.Instance.IsPlaying);
        }

        Aim(aim, AIshooter, true);
        yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
        yield return new WaitUntil(() => GameManager.Instance.IsPlaying);
        Fire();
    }

    private Vector3 GetTargetPoint()
    {
        List<Vector3> aims = new List<Vector3>();
        for (int i = 0; i < xSearch; i++)
        {
            for (int j = 0; j < ySearch; j++)
            {
                // Grid point in canvas units around the AIAim centre, scaled to pixels and offset
                // by the screen centre. Example: width 300 with xSearch 3 gives x offsets -150,
                // -50 and 50, so the right edge is never sampled.
                var cursorPoint = new Vector2(AIAim.sizeDelta.x / xSearch * i - AIAim.sizeDelta.x / 2 + AIAim.localPosition.x,
                    AIAim.sizeDelta.y / ySearch * j - AIAim.sizeDelta.y / 2 + AIAim.localPosition.y) *
                                  canvas.scaleFactor +
                                  new Vector2(Screen.width / 2, Screen.height / 2);
                // Keeps the points whose ray hits the building layer within 100 units.
                if (Physics.Raycast(_cam.ScreenPointToRay(cursorPoint), out var hit, 100, building))
                    aims.Add(cursorPoint);
            }
        }

        // When nothing is hit, a random grid cell is returned anyway.
        if (aims.Count != 0) return aims[Random.Range(0, aims.Count)];
        var xIndex = Random.Range(0, xSearch);
        var yIndex = Random.Range(0, ySearch);
        return new Vector2(AIAim.sizeDelta.x / xSearch * xIndex - AIAim.sizeDelta.x / 2 + AIAim.localPosition.x,
            AIAim.sizeDelta.y / ySearch * yIndex - AIAim.sizeDelta.y / 2 + AIAim.localPosition.y) *
               canvas.scaleFactor +
               new Vector2(Screen.width / 2, Screen.height / 2);
    }

    public void SetBullet(Bullet newBullet)
    {
        playerBullet = newBullet;
        // The display copy becomes the fired bullet only when a later SetUpAim is passed
        // playerBullet.
        LoadBullet(newBullet,playerShooter.ballHolder);
    }

    private void LoadBullet(Bullet newBullet, Transform holder)
    {
        foreach (Transform child in holder)
        {
            Destroy(child.gameObject);
        }

        var c = Instantiate(newBullet.bullet, holder);
        // Display copy, kept kinematic with its path line hidden because it is never launched.
        c.GetComponent<Rigidbody>().isKinematic = true;
        c.GetComponent<LineRenderer>().enabled = false;
        c.transform.localPosition = Vector3.zero;
        c.transform.localRotation = Quaternion.identity;
        c.GetComponent<BombTrigger>().SpawnSmoke();
    }
}

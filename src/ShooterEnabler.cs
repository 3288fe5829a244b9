/*
 * Arms the player's shot when a pointer presses on this UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShooterEnabler : MonoBehaviour, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        GameManager.Instance.Shooter.CanShoot();
    }
}

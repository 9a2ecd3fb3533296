/*
 * Opens a shop as an event step and holds the event until that shopkeeper reports it closed, the
 * context requests cancellation, or an optional timeout passes. It subscribes a close handler
 * before opening, can lock the initiator's MovementController, and opens through ShopUI.ShowShop
 * or Shopkeeper.OpenShop. On exit it unsubscribes and releases only a lock it applied itself.
 * OnStop repeats that cleanup for an executor that stops the coroutine from outside, and can also
 * close the shop.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Events/Actions/OpenShopAction")]
public class OpenShopAction : EventActionComponent
{
    [Header("Shop target")]
    [Tooltip("The Shopkeeper on scene to open.")]
    public Shopkeeper shopkeeper;

    [Tooltip("Optional Shop UI to use. If assigned, ShowShop(shopkeeper) will be called. Otherwise Shopkeeper.OpenShop() is called.")]
    public ShopUI shopUI;

    [Header("Initiator & movement")]
    [Tooltip("If not set, ctx.initiator will be used.")]
    public GameObject initiator;

    [Tooltip("If true — locks player's movement while shop is open by calling MovementController.LockMovement(true) on initiator.")]
    public bool lockPlayerMovement = true;

    [Header("Waiting")]
    [Tooltip("If >0 — maximum seconds to wait for the shop to be closed. 0 = wait indefinitely.")]
    public float timeoutSeconds = 0f;

    [Tooltip("If true — when cancelled (ctx.cancelRequested or OnStop) will attempt to close the shop.")]
    public bool closeShopOnCancel = true;

    /// <summary>
    /// Set only by the close handler, and only when the closed shop is the assigned one.
    /// </summary>
    bool _completed;
    /// <summary>
    /// Records that this run applied the lock, so cleanup releases only its own lock and releases
    /// it once.
    /// </summary>
    bool _weLockedMovement;
    MovementController _movementController;
    /// <summary>
    /// Kept so that Execute and OnStop can remove the same delegate that was added.
    /// </summary>
    System.Action<Shopkeeper> _onClosedHandler;

    public override IEnumerator Execute(EventContext ctx)
    {
        if (shopkeeper == null)
        {
            Debug.LogWarning($"OpenShopAction: shopkeeper not assigned on '{gameObject.name}'.");
            yield break;
        }

        // An inspector-assigned initiator takes priority over ctx.initiator, and ctx may be null.
        var initiatorGO = initiator != null ? initiator : (ctx?.initiator);

        if (lockPlayerMovement && initiatorGO != null)
        {
            _movementController = initiatorGO.GetComponent<MovementController>();
        }

        _completed = false;
        _weLockedMovement = false;
        _onClosedHandler = (shop) =>
        {
            if (shop == shopkeeper)
                _completed = true;
        };

        // Subscribing before opening means a close raised during opening is still caught.
        shopkeeper.OnShopClosed += _onClosedHandler;

        if (lockPlayerMovement && _movementController != null)
        {
            // If locking throws, the failure is logged and the flag stays false, so cleanup will
            // not unlock.
            try
            {
                _movementController.LockMovement(true);
                _weLockedMovement = true;
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"OpenShopAction: failed to LockMovement on '{initiatorGO?.name}'. Exception: {ex.Message}");
                _weLockedMovement = false;
            }
        }

        if (shopUI != null)
        {
            
            shopUI.ShowShop(shopkeeper);
        }
        else
        {
            shopkeeper.OpenShop();
        }

        // Counts scaled time, so with Time.timeScale at 0 the timeout never expires.
        float timer = 0f;

        // Checks run in order each frame: completion, then cancellation, then timeout. Completion
        // wins when several happen in the same frame.
        while (true)
        {
            if (_completed) break;

            if (ctx != null && ctx.cancelRequested)
            {
                if (closeShopOnCancel)
                {
                    try { shopkeeper.CloseShop(); } catch { }
                }
                break;
            }

            if (timeoutSeconds > 0f)
            {
                timer += Time.deltaTime;
                if (timer >= timeoutSeconds)
                {
                    Debug.LogWarning($"OpenShopAction: timeout waiting for shop '{shopkeeper.name}' to close.");
                    // A timeout closes the shop only under closeShopOnCancel; otherwise the shop
                    // stays open after the step ends.
                    if (closeShopOnCancel)
                    {
                        try { shopkeeper.CloseShop(); } catch { }
                    }
                    break;
                }
            }

            yield return null;
        }

        try
        {
            shopkeeper.OnShopClosed -= _onClosedHandler;
        }
        catch { }

        if (_weLockedMovement && _movementController != null)
        {
            try { _movementController.LockMovement(false); } catch (System.Exception) { }
            _weLockedMovement = false;
        }
    }

    /// <summary>
    /// Can run after Execute has already cleaned up. The cleared _weLockedMovement flag keeps the
    /// unlock from happening twice.
    /// </summary>
    public override void OnStop(EventContext ctx)
    {
        if (closeShopOnCancel && shopkeeper != null)
        {
            try { shopkeeper.CloseShop(); } catch { }
        }

        if (_weLockedMovement && _movementController != null)
        {
            try { _movementController.LockMovement(false); } catch { }
            _weLockedMovement = false;
        }

        if (_onClosedHandler != null && shopkeeper != null)
        {
            try { shopkeeper.OnShopClosed -= _onClosedHandler; } catch { }
        }

        base.OnStop(ctx);
    }

    public override bool CanBeInterrupted => true;
}

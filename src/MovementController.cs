/*
 * Moves a Rigidbody character in one of two modes chosen by useRootMotion. In the default mode,
 * FixedUpdate eases its own velocity and applies it; in root-motion mode, OnAnimatorMove applies
 * the Animator's root motion. SetInput turns 2D input into a desired XZ velocity of maxSpeed.
 * FixedUpdate moves currentVelocity toward that target at the acceleration or deceleration rate,
 * moves the body, optionally turns it toward travel, and raises velocity and start/stop events.
 * LockMovement zeroes the target, lets the body coast to rest, and forwards the lock to a
 * PlayerInteractor on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[DisallowMultipleComponent]
public class MovementController : MonoBehaviour
{
    [Tooltip("Настройки передвижения(ScriptableObject)")]
    public MovementSettings settings;

    [Tooltip("Если true, переходит на режим движения AnimatorRoot")]
    public bool useRootMotion = false;
    
    [Tooltip("Будет ли персонаж поворачиваться в сторону движения?")]
    public bool orientToMovement;
    
    private PlayerInteractor interactor;

    public event System.Action<Vector3> OnVelocityChanged;
    public event System.Action OnMoveStarted;
    public event System.Action OnMoveStopped;

    Rigidbody rb;
    Animator animator;
    
    Vector3 currentVelocity = Vector3.zero;
    Vector3 desiredVelocity = Vector3.zero;
    
    bool isSprint;
    bool isLocked;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Interpolation smooths rendering between physics steps. Frozen rotation stops collisions
        // from spinning the body, so only MoveRotation turns it.
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        animator = GetComponent<Animator>();
        interactor = GetComponent<PlayerInteractor>();
    }

    void FixedUpdate()
    {
        // In root-motion mode this step does nothing, and lock and input are ignored here.
        if (useRootMotion) return;
        if (isLocked)
        {
            DoStopPhysics();
            return;
        }
        
        // Accelerates while the target is faster than the current velocity, otherwise decelerates;
        // a turn at equal speed also uses deceleration. With the defaults, 0 to 4 takes about 0.13
        // s and 4 to 0 takes 0.16 s.
        float accel = (desiredVelocity.sqrMagnitude > currentVelocity.sqrMagnitude)
            ? settings.acceleration
            : settings.deceleration;
        // currentVelocity is the speed in units per second, reached at that rate; the body moves
        // by it each step, as in DoStopPhysics, so it settles at maxSpeed (times the sprint).
        currentVelocity = Vector3.MoveTowards(currentVelocity, desiredVelocity, accel * Time.fixedDeltaTime);
        
        // Snaps speeds below the threshold to zero so the body stops exactly and the stop event
        // below can fire.
        if (currentVelocity.sqrMagnitude < settings.stopThreshold * settings.stopThreshold)
            currentVelocity = Vector3.zero;
        
        // Sprint scales only the displacement. currentVelocity, GetVelocity and OnVelocityChanged
        // report the unsprinted speed.
        rb.MovePosition(rb.position + currentVelocity * (isSprint ? settings.sprintMultiplier : 1f) * Time.fixedDeltaTime);
        
        if (orientToMovement && currentVelocity.sqrMagnitude > 0.0001f)
        {
            Quaternion want = Quaternion.LookRotation(currentVelocity.normalized, Vector3.up);
            // Turns a fixed fraction of the remaining angle each step, for example 10 × 0.02 s =
            // 0.2 at a 0.02 s physics step.
            rb.MoveRotation(Quaternion.Slerp(rb.rotation, want, settings.rotationSpeed * Time.fixedDeltaTime));
        }
        
        OnVelocityChanged?.Invoke(currentVelocity);

        // These events fire on every physics step while their condition holds, not only on change.
        // While the body is slowing to a stop, neither fires.
        if (currentVelocity.magnitude > 0.01f && desiredVelocity.magnitude > 0.01f)
        {
            OnMoveStarted?.Invoke();
        }
        else if (currentVelocity.magnitude <= 0.01f)
        {
            OnMoveStopped?.Invoke();
        }
    }

    void OnAnimatorMove()
    {
        // Without an Animator on this object, root-motion mode leaves the body where it is.
        if (!useRootMotion || animator == null || rb == null) return;

        Vector3 deltaPos = animator.deltaPosition;
        rb.MovePosition(rb.position + deltaPos);
        
        if (orientToMovement && deltaPos.sqrMagnitude > 0.0001f)
        {
            Quaternion desired = Quaternion.LookRotation(deltaPos.normalized, Vector3.up);
            rb.MoveRotation(desired);
        }

        // Dividing the frame's displacement by its duration gives listeners units per second, the
        // same as in physics mode.
        currentVelocity = deltaPos / Time.deltaTime;
        OnVelocityChanged?.Invoke(currentVelocity);
    }
    
    /// <summary>
    /// Normalizing means any nonzero stick tilt asks for full speed: (0.3, 0) becomes (4, 0, 0)
    /// with the default maxSpeed. Input y maps to world Z, and zero input stays zero.
    /// </summary>
    public void SetInput(Vector2 input)
    {
        if (isLocked)
        {
            desiredVelocity = Vector3.zero;
            return;
        }
        
        Vector3 v = new Vector3(input.x, 0f, input.y);
        desiredVelocity = v.normalized * settings.maxSpeed;
    }

    /// <summary>
    /// Coasts down at the deceleration rate, without sprint, rotation or events.
    /// </summary>
    private void DoStopPhysics()
    {
        currentVelocity = Vector3.MoveTowards(currentVelocity, Vector3.zero, settings.deceleration * Time.fixedDeltaTime);
        rb.MovePosition(rb.position + currentVelocity * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Unlocking does not restore the previous target; the next SetInput call does.
    /// </summary>
    public void LockMovement(bool locked)
    {
        isLocked = locked;
        if (locked)
        {
            desiredVelocity = Vector3.zero;
        }
        if (interactor != null)
        {
            interactor.SetLocked(locked);
        }
    }

    /// <summary>
    /// FixedUpdate eases from this value back toward the desired velocity on its next step.
    /// </summary>
    public void SetVelocity(Vector3 vel)
    {
        currentVelocity = vel;
    }
    
    public Vector3 GetVelocity()
    {
        return currentVelocity;
    }
    
    public void SetSprint(bool s) { isSprint = s; }
}

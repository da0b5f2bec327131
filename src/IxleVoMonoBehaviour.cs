/*
 * Its DelayCall runs an action after a delay, using a coroutine on this behaviour.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the project's behaviours: Unity's messages are forwarded to virtual methods that the
/// subclasses override.
/// </summary>
public class IxleVoMonoBehaviour : MonoBehaviour
{
    private void Awake()
    {
        _Awake();
    }

    private void Start()
    {
        _Start();
    }

    private void OnEnable()
    {
        _OnEnable();
    }

    private void OnDisable()
    {
        _OnDisable();
    }

    private void OnDestroy()
    {
        _OnDestroy();
    }

    public virtual void _Awake()
    {
    }

    public virtual void _Start()
    {
    }

    public virtual void _OnEnable()
    {
    }

    public virtual void _OnDisable()
    {
    }

    public virtual void _OnDestroy()
    {
    }

    public void DelayCall(float seconds, Action action)
    {
        StartCoroutine(delayCall(seconds, action));
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, and the coroutine stops if the object is deactivated or
    /// destroyed, so the action then never runs.
    /// </summary>
    private IEnumerator delayCall(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}

/*
 * Holds a Unity asset or component as item, paired with a trigger string and index, or with an
 * EventTime, through a generic class chain. Concrete [Serializable] subclasses fix the type
 * parameter so the Unity Editor can serialize these settings.
 */
using System;
using UnityEngine;

//無名クラスTを指定して使う
public class Data<T>
{
    public T item;
}

//enumと無名クラスTを指定して使う
public class DataEnum<T> : Data<T>
{
    public string trigger;
    public int index = 0;
}

//以下使いまわす専用のクラスたち.使い回す理由は、Editorのためにシリアライズする必要があるから
[Serializable]
public class DataEnum_Object : DataEnum<GameObject>
{ }

[Serializable]
public class DataEnum_Particle : DataEnum<ParticleSystem>
{ }
[Serializable]
public class DataEnum_Sound : DataEnum<AudioClip>
{ }
[Serializable]
public class DataEnum_Source : DataEnum<AudioSource>
{ }

[Serializable]
public class DataEnum_Animation : DataEnum_Object
{
    public bool forceEnabled = true;
}

[Serializable]
public class DataEnum_Animation_Object : DataEnum_Animation
{
    public DataEnum_Object type;
}

[Serializable]
public class DataEnum_Source_Volume : DataEnum_Source
{ public float delay = 0f; }

[Serializable]
public class DataEnum_Animation_Delayed : DataEnum_Animation
{
    public float delay = 0f;
}

//ランダムで時間をずらしたいときに使う遅延エニメーション
[Serializable]
public class DataEnum_Animation_RandomDelayed : DataEnum_Animation_Delayed
{
    /// <summary>
    /// Adds an upper delay bound alongside the inherited delay, for randomly staggered animation.
    /// </summary>
    public float maxDelay = 0f;
}

/// <summary>
/// Abstract and not [Serializable], so only concrete subclasses such as DataEvent_Sound can be
/// created and serialized.
/// </summary>
public abstract class DataEvent<T> : Data<T>
{
    public EventTime time;
}

[Serializable]
public class DataEvent_Sound : DataEvent<AudioClip>
{
}

[Serializable]
public class DataEvent_Particle : DataEvent<ParticleSystem>
{
}

/*
 * Tracks legacy Animation clips through one shared instance and polls them so a callback runs
 * after each clip stops. PlayAnim starts a clip and adds an entry to the play list. Update checks
 * the entries, nulls finished slots in place, and clears the list once every slot is null. Nothing
 * else drives Update, so callbacks fire only when the owner calls it. The constructor throws on
 * any second instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class EffectAnimationManager
{
    public static EffectAnimationManager Singleton;

    List<AnimData> m_playList = new List<AnimData>();
    List<AnimData> m_removeList = new List<AnimData>();
    public EffectAnimationManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new System.Exception();
        }
    }

    public void Update()
    {
        if (m_playList.Count <= 0)
            return;

        int cnt = 0;
        // Finished slots are nulled so indices stay valid during the loop; the nulls counted are
        // only those left from earlier passes, so a list whose last clips finish now is cleared on
        // the following call.
        for (int i = 0; i < m_playList.Count; ++i)
        {
            if (m_playList[i] == null)
            {
                cnt++;
            }
            else if (m_playList[i].IsPlayed())
            {
                m_removeList.Add(m_playList[i]);
                m_playList[i] = null;
            }
        }

        if (m_removeList.Count > 0)
        {
            for (int i = 0; i < m_removeList.Count; ++i)
            {
                m_removeList[i] = null;
            }

            m_removeList.Clear();
        }

        if (cnt >= m_playList.Count && cnt > 0)
            m_playList.Clear();
    }

    public void PlayAnim(Animation anim, string animName, Action onPlayed = null)
    {
        // The request is ignored while the same Animation is tracked as playing, even if the clip
        // name differs.
        if (m_playList.Count(delegate(AnimData p)
        {
            return p != null && p.anim == anim && p.isPlaying == true;
        }) <= 0)
        {
            AnimData data = new AnimData();
            data.anim = anim;
            data.animName = animName;
            data.onPlayed = onPlayed;

            data.anim.enabled = true;
            data.isPlaying = true;
            data.anim.Play(animName);

            m_playList.Add(data);
        }
    }

    class AnimData
    {
        public string animName;
        public Animation anim;
        public Action onPlayed;
        public bool isPlaying;

        bool isEnd;
        /// <summary>
        /// Once the clip is seen stopped, the callback runs once and is dropped, and every later
        /// call returns true at once.
        /// </summary>
        public bool IsPlayed()
        {
            if (isEnd)
                return isEnd;

            if (!anim.IsPlaying(animName) && isPlaying)
            {
                isPlaying = false;
                if (onPlayed != null)
                    onPlayed();
                onPlayed = null;
                isEnd = true;
            }
            else
            {
                isEnd = false;
            }

            return isEnd;
        }
    }
}

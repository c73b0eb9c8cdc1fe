/*
 * Reads a server queue object, giving whether the player joined it and its size.
 */
using Bingo.Settings;
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BingoQueue : SFSObjectWrapper<BingoQueue>
{
    public BingoQueue(System.Object obj) : base(obj)
    {
    }

    public bool Joined
    {
        get
        {
            return GetBool("joined");
        }
    }

    public int Size
    {
        get
        {
            return GetInt("size");
        }
    }
}

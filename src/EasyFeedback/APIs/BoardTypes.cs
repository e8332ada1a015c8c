/*
 * Serializable data types for board payloads. Enums cover permission, voting and comment access,
 * card aging and invitation settings. Wrapper structs each hold one array of boards, labels or
 * lists, and further structs carry label colour names, board preferences and a subscribed flag.
 */
using System;
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace EasyFeedback.APIs
{
    public enum PermissionLevel
    {
        org,
        /// <summary>
        /// The @ prefix lets the C# keywords private and public serve as member names, so these
        /// members are named private and public.
        /// </summary>
        @private,
        @public,
    }

    public enum AccessibilityLevel
    {
        disabled,
        members,
        observers,
        org,
        @public,
    }

    public enum CardAgeMode
    {
        regular,
        pirate,
    }

    public enum Invitations
    {
        admins,
        members,
    }

    [Serializable]
    public struct BoardCollection
    {
        public Board[] boards;
    }

    [Serializable]
    public struct LabelCollection
    {
        public Label[] labels;
    }

    [Serializable]
    public struct ListCollection
    {
        public List[] lists;
    }

    [Serializable]
    public struct LabelNames
    {
        public string green;
        public string yellow;
        public string orange;
        public string red;
        public string purple;
        public string blue;
        public string sky;
        public string lime;
    }

    [Serializable]
    public struct Prefs
    {
        /// <summary>
        /// Each value-type field is nullable, so an unset preference stays null and can be told
        /// apart from a real false or first enum value.
        /// </summary>
        public PermissionLevel? permissionLevel;

        public AccessibilityLevel? voting;

        public AccessibilityLevel? comments;

        public Invitations? invitations;

        public bool? selfJoin;

        public bool? cardCovers;

        public CardAgeMode? cardAging;

        public bool? calendarFeedEnabled;

        public string background;

        public object backgroundImage;

        public object backgroundImageScaled;

        public bool? backgroundTile;

        public string backgroundBrightness;

        public string backgroundColor;

        public bool? canBePublic;

        public bool? canBeOrg;

        public bool? canBePrivate;

        public bool? canInvite;
    }

    [Serializable]
    public struct Subscribed
    {
        public bool _value;
    }
}

/*
 * Same fields as Readme but a distinct asset type: icon, title, sections, layout flag.
 */
using System;
using UnityEngine;

public class ReadmeBE2 : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}

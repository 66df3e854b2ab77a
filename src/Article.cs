using UnityEngine;

public class Article : ScriptableObject
{
    /// <summary>
    /// If true, is more significant story event that happens on certain year, regardless of Great Power influence.
    /// </summary>
    public bool isStoryEvent;
    
    /// <summary>
    /// Year when the event happens.
    /// </summary>
    public int year;
    public string header;
    public string body;
    public string condition;
    public string result;
    public string image;
    public string sound;

    /// <summary>
    /// Returns this so a newly created instance can be set up in a single expression.
    /// </summary>
    public Article Init(bool isStoryEvent, int year, string header, string body, string condition, string result, string image, string sound)
    {
        this.isStoryEvent = isStoryEvent;
        this.year = year;
        this.header = header;
        this.body = body;
        this.condition = condition;
        this.result = result;
        this.image = image;
        this.sound = sound;
        return this;
    }
}

/*
 * Serializable base type holding a chat action name in one string field.
 */
using System;

[Serializable]
public class BaseChatAction
{
    public string action;
}

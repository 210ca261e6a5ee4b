/*
 * Holds a process-wide unlocked flag. UnlockComputer raises OnComputerUnlocked only on the call
 * that first sets the flag. ResetGlobalState clears the flag and leaves subscribers attached.
 */
using UnityEngine;

/// <summary>
/// 摩斯电码小游戏的全局状态：电脑是否已经解锁（小游戏本身不在这个项目里）
/// </summary>
public static class MorseCodeGameRuntime
{
    public static bool IsComputerUnlocked { get; private set; }

    public static event System.Action OnComputerUnlocked;

    // 解锁电脑，只通知一次
    public static void UnlockComputer()
    {
        if (IsComputerUnlocked) return;

        IsComputerUnlocked = true;
        Debug.Log("[MorseCodeGameRuntime] Computer unlocked.");
        OnComputerUnlocked?.Invoke();
    }

    // 重新开始时回到未解锁状态
    public static void ResetGlobalState()
    {
        IsComputerUnlocked = false;
    }
}

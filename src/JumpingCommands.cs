/*
 * Defines small fixed-layout command structs, each reporting a one-byte command code from 1 to 4
 * that WebsocketClient.GetBytes writes ahead of the struct's packed bytes when building an
 * outgoing frame.
 */
using System;
using System.Runtime.InteropServices;

public interface IJumpingCommand {
    Byte getCommand();
}


[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct MatchJumpingCommand: IJumpingCommand {
    public Byte data1;
    public Byte data2;
    public Byte getCommand() {
        return 1;
    }
}

/// <summary>
/// Has no fields, but an empty struct still marshals to one byte, so its frame is two bytes long.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct InitCompleteCommand: IJumpingCommand {
    public Byte getCommand() {
        return 2;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct JumpCommand: IJumpingCommand {
    public Byte data1;
    public Byte data2;
    public Byte getCommand() {
        return 3;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct FinishCommand: IJumpingCommand {
    public Byte data1;
    public Byte data2;
    public Byte getCommand() {
        return 4;
    }
}

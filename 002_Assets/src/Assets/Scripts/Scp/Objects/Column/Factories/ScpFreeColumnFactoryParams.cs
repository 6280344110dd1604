/*
 * Parameter object for ScpFreeColumnFactory. Both constructors turn on link-port creation and tool
 * owner override. Only the parameterless one sets shouldRegisterEntity, so the key-info
 * constructor keeps whatever value its base constructor assigns.
 */
using System;

[Serializable]
public class ScpFreeColumnFactoryParams : ScpSimpleColumnFactoryParams<ScpFreeColumn, ScpFreeColumnKeyInfos>
{
    public ScpFreeColumnFactoryParams() {
        this.shouldRegisterEntity = true;
        this.shouldCreateEntityLinkPorts = true;
        this.allowToolOwnerOverride = true;
    }

    public ScpFreeColumnFactoryParams(ScpFreeColumnKeyInfos keyInfos, ScpFreeColumn existingFreeColumn) : base(keyInfos, existingFreeColumn) {
        this.shouldCreateEntityLinkPorts = true;
        this.allowToolOwnerOverride = true;
    }
}

/*
 * Builds the inspector panel for a composite design spawner and keeps it in step with the spawner.
 * CreateInspectorComponents lays out two groups. The first holds the seed, the spawner type and
 * the composite design ID. The second holds the desired local size and rotation, split per axis.
 * Each field gets a getter and a setter closed over the spawner, so edits write straight to the
 * entity. BindRefreshUIOnTarget hooks RefreshUI to the spawner's modification and type-change
 * events. RefreshUI then shows the anchor group only while the spawner type is ORIGIN_ANCHOR.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpCompositeDesignSpawnerInspectorDescriptor : ScpInspectorDescriptor
{
    /// <summary>
    /// Holds the group returned by the second CreateInspectorComponent call. RefreshUI toggles it,
    /// so it must be assigned before the first refresh.
    /// </summary>
    private ScpInspectorComponent anchorPlacementComponent;

    public ScpCompositeDesignSpawnerInspectorDescriptor(ScpCompositeDesignSpawner designItemSpawner)
        : base(designItemSpawner)
    {}

    /// <summary>
    /// Subscribes the same three events that UnbindRefreshUIOnTarget removes. Keep both lists
    /// identical, or RefreshUI stays attached after unbinding. Binding twice without unbinding adds
    /// RefreshUI twice, so it runs twice per event.
    /// </summary>
    public override void BindRefreshUIOnTarget()
    {
        ScpDesignSpawner designSpawner = targetEntity as ScpDesignSpawner;

        designSpawner.onEndModification += RefreshUI;
        designSpawner.onUpdateModification += RefreshUI;
        designSpawner.onSpawnerTypeChanged += RefreshUI;
    }

    /// <summary>
    /// Mirror of the bind step. Each -= removes one subscription of RefreshUI from the matching
    /// event.
    /// </summary>
    public override void UnbindRefreshUIOnTarget()
    {
        ScpDesignSpawner designSpawner = targetEntity as ScpDesignSpawner;

        designSpawner.onEndModification -= RefreshUI;
        designSpawner.onUpdateModification -= RefreshUI;
        designSpawner.onSpawnerTypeChanged -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        IScpEntity scpEntity = targetEntity;
        ScpCompositeDesignSpawner compositeDesignSpawner = scpEntity as ScpCompositeDesignSpawner;

        // Leaves the panel empty when the target is not a composite design spawner or there is no
        // parent element to attach to.
        if (compositeDesignSpawner is null || parentVisualElement is null)
        {
            return;
        }

        VisualElement parentElement = parentVisualElement;

        // ScpIntField takes the setter first and the getter second. The enum dropdown takes the
        // getter first. Keep that order when adding fields.
        CreateInspectorComponent
        (
            parentElement,
            new ScpInspectorGroup
            (
                () => "Design Item Spawner",

                new List<ScpInspectorComponent>()
                {
                    new ScpInspectorRow
                    (
                        () => "Generation seed",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpIntField(compositeDesignSpawner.SetGenerationSeed, compositeDesignSpawner.GetGenerationSeed, new List<ScpInspectorComponent>() )
                        }
                    ),

                    new ScpInspectorRow
                    (
                        () => "Spawner Type",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpEnumDropdownField<EDesignSpawnerType>(compositeDesignSpawner.GetSpawnerType, compositeDesignSpawner.SetSpawnerType, new List<ScpInspectorComponent>() )
                        }
                    ),

                    new ScpInspectorRow
                    (
                        () => "Composite design ID",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpIntField
                            (
                                (id) =>
                                {
                                    // The field edits a number, but the spawner stores design key
                                    // infos. So the typed ID is looked up in the composite design
                                    // library and the result is passed on. The getter below maps
                                    // back by reading the ID off the current design.
                                    ScpCompositeDesignKeyInfos compositeDesignKeyInfos = ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(id);
                                    compositeDesignSpawner.SetCompositeDesign(compositeDesignKeyInfos);
                                },
                                () => compositeDesignSpawner.GetCompositeDesign().GetCompositeDesignID(),
                                 new List<ScpInspectorComponent>() 
                            )
                        }
                    ),
                }
            )
        );

        // The returned component is kept so that RefreshUI can hide or show this whole group by
        // spawner type.
        anchorPlacementComponent = CreateInspectorComponent
        (
            parentVisualElement,
            new ScpInspectorGroup
            (
                () => "Anchor Placement properties",

                new List<ScpInspectorComponent>()
                {
                    new ScpInspectorRow
                    (
                        () => "Desired size X",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpFloatField((value) =>
                            {
                                // Vector3 is a struct, so the value read here is a copy. Changing
                                // one axis therefore needs a read, an edit and a write back
                                // through SetDesiredLocalSize. Without that last call the edit is
                                // lost. The other two axes keep their current values.
                                Vector3 desiredSize = compositeDesignSpawner.GetDesiredLocalSize();
                                desiredSize.x = value;
                                compositeDesignSpawner.SetDesiredLocalSize(desiredSize);
                            },
                            () => compositeDesignSpawner.GetDesiredLocalSize().x,
                            new List<ScpInspectorComponent>(), "", 2)
                        }
                    ),

                    new ScpInspectorRow
                    (
                        () => "Desired size Y",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpFloatField((value) =>
                            {
                                Vector3 desiredSize = compositeDesignSpawner.GetDesiredLocalSize();
                                desiredSize.y = value;
                                compositeDesignSpawner.SetDesiredLocalSize(desiredSize);
                            },
                            () => compositeDesignSpawner.GetDesiredLocalSize().y,
                            new List<ScpInspectorComponent>(), "", 2)
                        }
                    ),

                    new ScpInspectorRow
                    (
                        () => "Desired size Z",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpFloatField((value) =>
                            {
                                Vector3 desiredSize = compositeDesignSpawner.GetDesiredLocalSize();
                                desiredSize.z = value;
                                compositeDesignSpawner.SetDesiredLocalSize(desiredSize);
                            },
                            () => compositeDesignSpawner.GetDesiredLocalSize().z,
                            new List<ScpInspectorComponent>(), "", 2)
                        }
                    ),

                    new ScpInspectorRow
                    (
                        () => "Desired rotation X",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpFloatField((value) =>
                            {
                                // Rotation is stored as a quaternion but edited as Euler angles.
                                // So the current rotation is converted, one angle is replaced and
                                // the result is rebuilt. The getter reads eulerAngles, which Unity
                                // reports in 0 to 360. For example, typing -30 for X reads back as
                                // 330.
                                Quaternion desiredRotation = compositeDesignSpawner.GetLocalDesiredRotation();
                                Vector3 desiredRotationEulerAngles = desiredRotation.eulerAngles;
                                desiredRotationEulerAngles.x = value;

                                // Rebuilding from Euler angles can re-express the other axes. For
                                // X, Unity's eulerAngles keep it within 0–90 or 270–360. So
                                // entering 120 for X reads back as 60, with Y and Z each shifted
                                // by 180, describing the same rotation.
                                desiredRotation = Quaternion.Euler(desiredRotationEulerAngles);

                                compositeDesignSpawner.SetDesiredLocalRotation(desiredRotation);
                            },
                            () => compositeDesignSpawner.GetLocalDesiredRotation().eulerAngles.x,
                            new List<ScpInspectorComponent>(), "", 2, "°")
                        }
                    ),

                    new ScpInspectorRow
                    (
                        () => "Desired rotation Y",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpFloatField((value) =>
                            {
                                Quaternion desiredRotation = compositeDesignSpawner.GetLocalDesiredRotation();
                                Vector3 desiredRotationEulerAngles = desiredRotation.eulerAngles;
                                desiredRotationEulerAngles.y = value;

                                desiredRotation = Quaternion.Euler(desiredRotationEulerAngles);

                                compositeDesignSpawner.SetDesiredLocalRotation(desiredRotation);
                            },
                            () => compositeDesignSpawner.GetLocalDesiredRotation().eulerAngles.y,
                            new List<ScpInspectorComponent>(), "", 2, "°")
                        }
                    ),

                    new ScpInspectorRow
                    (
                        () => "Desired rotation Z",

                        new List<ScpInspectorComponent>()
                        {
                            new ScpFloatField((value) =>
                            {
                                Quaternion desiredRotation = compositeDesignSpawner.GetLocalDesiredRotation();
                                Vector3 desiredRotationEulerAngles = desiredRotation.eulerAngles;
                                desiredRotationEulerAngles.z = value;

                                desiredRotation = Quaternion.Euler(desiredRotationEulerAngles);

                                compositeDesignSpawner.SetDesiredLocalRotation(desiredRotation);
                            },
                            () => compositeDesignSpawner.GetLocalDesiredRotation().eulerAngles.z,
                            new List<ScpInspectorComponent>(), "", 2, "°")
                        }
                    ),
                }
            )
        );
    }

    /// <summary>
    /// Runs on every bound event. This lets the anchor group appear or disappear as soon as the
    /// spawner type changes.
    /// </summary>
    public override void RefreshUI()
    {
        ScpDesignSpawner designSpawner = targetEntity as ScpDesignSpawner;

        anchorPlacementComponent.SetVisibility(designSpawner.GetSpawnerType() == EDesignSpawnerType.ORIGIN_ANCHOR);

        // The base refresh runs after the visibility change, so it works on the updated layout.
        base.RefreshUI();
    }
}

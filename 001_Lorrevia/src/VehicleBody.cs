using Lorrevia.Utils;
using UnityEngine;

public class VehicleBody : MonoBehaviour
{
    private PlayerAnimator characterAnimator;
    private GameObject bodyInstance;
    private GameObject antennaInstance;
    private int primaryColor, secondaryColor;
    private VehicleBodyDefinition bodyDef = null;
    private VehiclePatternDefinition patternDef = null;
    private VehicleAntennaDefinition antennaDef = null;


    public GameObject BodyInstance { get { return this.bodyInstance; } }

    private void Awake()
    {
        this.characterAnimator = GetComponent<PlayerAnimator>();
    }

    public void SetVehicle(VehicleSelection selection)
    {
        // If we don't have a selection, just pick the first for each category.
        if (selection.Body == null)
        {
            selection.Body = VehicleManager.GetDefaultItem<VehicleBodyDefinition>(VehicleCustomizationCategory.Body);
        }

        if (selection.Pattern == null)
        {
            // The default pattern depends on the body, so the body default must be set first.
            selection.Pattern = VehicleManager.GetDefaultItem<VehiclePatternDefinition>(VehicleCustomizationCategory.Pattern, selection.Body);
        }

        if (selection.Antenna == null)
        {
            selection.Antenna = VehicleManager.GetDefaultItem<VehicleAntennaDefinition>(VehicleCustomizationCategory.Antenna);
        }

        // Update anything?
        bool wholeBody = bodyDef == null || bodyDef != selection.Body;
        bool updatePattern = wholeBody || patternDef == null || patternDef != selection.Pattern;
        bool updateAntenna = wholeBody || antennaDef == null || antennaDef != selection.Antenna;

        // If we're updating the antenna, destroy the old one if there was one.
        if (updateAntenna)
        {
            // The antenna is destroyed before the body. When only the body is updated, the antenna
            // is destroyed along with it as a child under its socket.
            GameObject.Destroy(this.antennaInstance);
            this.antennaDef = null;
            this.antennaInstance = null;
        }

        // If we're updating the body, destroy the old one if there was one.
        if (wholeBody)
        {
            // No longer has a vehicle.
            if (this.characterAnimator != null) this.characterAnimator.Vehicle = null;
            GameObject.Destroy(this.bodyInstance);
            this.bodyDef = null;
            this.bodyInstance = null;
        }

        CharacterVehicle cV = null;

        // SETUP THE BODY.
        if (wholeBody)
        {
            this.bodyDef = selection.Body;

            // Setup the model instance.
            this.bodyInstance = GameObject.Instantiate(VehicleManager.GetResources<ResourcePrefabDefinition>(this.bodyDef).Prefab);
            this.bodyInstance.transform.parent = this.transform;
            // Reset local transform.
            this.bodyInstance.transform.Reset();
            cV = this.bodyInstance.GetComponent<CharacterVehicle>();
            // Now has a vehicle.
            if (this.characterAnimator != null) this.characterAnimator.Vehicle = cV;
        }


        // When the body is kept, the vehicle component is looked up on the existing instance so
        // the pattern and colours can be applied again.
        if (cV == null && this.bodyInstance != null)
        {
            cV = this.bodyInstance.GetComponent<CharacterVehicle>();
        }

        // SETUP THE PATTERN HERE - APPLY TO CHARACTER VEHICLE.
        if (updatePattern)
        {
            this.patternDef = selection.Pattern;
            var patternResources = VehicleManager.GetResources<ResourceTextureDefinition>(this.patternDef);
            // If null, will show missing shader.
            if (patternResources.Texture) patternResources.ApplyMain(cV.Material);
        }

        // SETUP THE ANTENNA HERE.
        if (updateAntenna)
        {
            this.antennaDef = selection.Antenna;
            var antennaResources = VehicleManager.GetResources<ResourcePrefabDefinition>(this.antennaDef);

            if (antennaResources.Prefab != null)
            {
                //Create the antenna instance and attach to the body's socket.
                this.antennaInstance = GameObject.Instantiate(antennaResources.Prefab);
                this.antennaInstance.transform.parent = cV.AntennaSocket.transform;
                // Reset local transform
                this.antennaInstance.transform.Reset();
            }
        }

        // Set the colours.
        this.primaryColor = selection.PrimaryColor;
        this.secondaryColor = selection.SecondaryColor;
        ColorTintDefinition cA = VehicleManager.GetColor(this.primaryColor);
        ColorTintDefinition cB = VehicleManager.GetColor(this.secondaryColor);

        // Only ColorA of each tint is used: the primary tint supplies the first colour and the
        // secondary tint supplies the second.
        ColorTintDefinition.Apply(cV.Material, cA.ColorA, cB.ColorA);

        // If in a stage, set dynamic bones to not go crazy
        if (BaseStageScript.HasInstance)
        {
            DynamicBone[] bones = GetComponentsInChildren<DynamicBone>();
            Camera mainCamera = Camera.main;
        
            foreach (DynamicBone bone in bones)
            {
                // Disable dynamic bones when too far from the camera
                if (mainCamera != null)
                {
                    bone.m_DistantDisable = true;
                    // Bones farther than 30 units from the main camera stop simulating.
                    bone.m_DistanceToObject = 30f;
                    bone.m_ReferenceObject = Camera.main.transform;
                }
            }
        }
    }
}

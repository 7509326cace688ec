/*
 * Bundles a player's character, vehicle and pet selections and moves them as one unit between the
 * network and XML. Write and Read handle the three parts in the same fixed order, character then
 * vehicle then pet, so both sides of a connection must agree on that order. ToXml and Parse pair
 * up through the child element names "Avatar", "Vehicle" and "Pet".
 */
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Logic.Mode
{
    /// <summary>
    /// Contains the character, vehicle and pet selections of a player.
    /// It can be sent over the network and saved as XML.
    /// </summary>
    public class PlayerAvatar
    {
        private CharacterSelection selection;
        private VehicleSelection vehicleSelection;
        private PetSelection petSelection;

        /// <summary>
        /// A new avatar starts with a default-constructed selection in each of its three parts, so
        /// none of the getters returns null.
        /// </summary>
        public PlayerAvatar()
        {
            this.selection = new CharacterSelection();
            this.vehicleSelection = new VehicleSelection();
            this.petSelection = new PetSelection();
        }


        /// <summary>
        /// Used only by Read and Parse, which build each part first and then hand all three over
        /// together.
        /// </summary>
        private PlayerAvatar(CharacterSelection selection, VehicleSelection vehicleSelection, PetSelection petSelection)
        {
            this.selection = selection;
            this.vehicleSelection = vehicleSelection;
            this.petSelection = petSelection;
        }

        public CharacterSelection Selection
        {
            get { return this.selection; }
        }

        public VehicleSelection VehicleSelection
        {
            get { return this.vehicleSelection; }
        }

        public PetSelection PetSelection
        {
            get { return this.petSelection; }
        }

        /// <summary>
        /// Appends three sibling children to the given element; the caller's element becomes the
        /// parent of "Avatar", "Vehicle" and "Pet", with each selection writing into its own child.
        /// </summary>
        public void ToXml(XElement xe)
        {
            XElement avatarElement = new XElement("Avatar");
            this.selection.ToXml(avatarElement);

            XElement vehicleElement = new XElement("Vehicle");
            this.vehicleSelection.ToXml(vehicleElement);

            XElement petElement = new XElement("Pet");
            this.petSelection.ToXml(petElement);

            xe.Add(avatarElement);
            xe.Add(vehicleElement);
            xe.Add(petElement);
        }

        /// <summary>
        /// Each part writes itself straight after the previous one, with no length or tag between
        /// them, so Read depends on this exact order.
        /// </summary>
        public void Write(NetworkWriter writer)
        {
            this.selection.Write(writer);
            this.vehicleSelection.Write(writer);
            this.petSelection.Write(writer);
        }

        /// <summary>
        /// Reads the parts in the same order Write used; reordering either method would misread
        /// every later field in the stream.
        /// </summary>
        public static PlayerAvatar Read(NetworkReader reader)
        {
            CharacterSelection selection = CharacterSelection.Read(reader);
            VehicleSelection vehicleSelection = VehicleSelection.Read(reader);
            PetSelection petSelection = PetSelection.Read(reader);
            return new PlayerAvatar(selection, vehicleSelection, petSelection);
        }

        /// <summary>
        /// A missing child element does not fail the parse: that part falls back to a
        /// default-constructed selection. For example, XML with only an "Avatar" child gives the
        /// parsed character plus a default vehicle and a default pet.
        /// </summary>
        public static PlayerAvatar Parse(XElement xe)
        {
            XElement characterElement = xe.Element("Avatar");
            CharacterSelection avatar = null;
            if (characterElement == null)
            {
                avatar = new CharacterSelection();
            }
            else
            {
                avatar = CharacterSelection.FromXml(characterElement);
            }

            XElement vehicleElement = xe.Element("Vehicle");
            VehicleSelection vehicleSelection = null;
            if (vehicleElement == null)
            {
                vehicleSelection = new VehicleSelection();
            }
            else
            {
                vehicleSelection = VehicleSelection.FromXml(vehicleElement);
            }

            XElement petElement = xe.Element("Pet");
            PetSelection petSelection = null;
            if (petElement == null)
            {
                petSelection = new PetSelection();
            }
            else
            {
                petSelection = PetSelection.FromXml(petElement);
            }

            PlayerAvatar result = new PlayerAvatar(avatar, vehicleSelection, petSelection);
            return result;
        }
    }
}

using System.Xml.Linq;
using Logic.Mode;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
    public class PlayerTests
    {
        // Customize avatar, pet and vehicle: the choices made from the shipped catalogs are kept in the player profile
        // (farms.xml) by id and come back as the same items.
        [Fact]
        public void CustomizedAvatarComesBackFromTheProfile()
        {
            CharacterManager.RefreshCollection();
            VehicleManager.RefreshCollection();
            PetManager.RefreshCollection();

            var avatar = new PlayerAvatar();
            Assert.Equal("BodyFemale", avatar.Selection.Body.FullId);
            Assert.Equal("Tractor", avatar.VehicleSelection.Pattern.BodyId);

            // A new body type brings that type's default body, head and hair.
            avatar.Selection.SetBodyType(BodyTypes.Male);
            avatar.Selection.Features.HairColor = 1;
            avatar.Selection.EmoteList[2] = CharacterManager.GetCharacterItem<CharacterEmoteDefinition>("EmoteWave");
            avatar.PetSelection.Body = PetManager.GetPetItem<PetBodyDefinition>("PetCat");
            avatar.VehicleSelection.PrimaryColor = 1;

            var profile = new XElement("Player");
            avatar.ToXml(profile);
            var loaded = PlayerAvatar.Parse(XElement.Parse(profile.ToString()));

            Assert.Equal(BodyTypes.Male, loaded.Selection.Features.BodyType);
            Assert.Equal(new[] { "BodyMale", "HeadMale", "HairMale" },
                new[] { loaded.Selection.Body.FullId, loaded.Selection.Head.FullId, loaded.Selection.Hair.FullId });
            Assert.Equal(1, loaded.Selection.Features.HairColor);
            Assert.Equal("EmoteWave", loaded.Selection.EmoteList[2].FullId);
            Assert.Equal(PetBodyTypes.Cat, loaded.PetSelection.Body.BodyType);
            Assert.Equal(1, loaded.VehicleSelection.PrimaryColor);
            Assert.Same(avatar.VehicleSelection.Pattern, loaded.VehicleSelection.Pattern);
        }

        // A profile saved with more colours than the catalogs hold now: the pet and the avatar take the last colour and
        // are still built.
        [Fact]
        public void ColoursBeyondTheCatalogsStillBuildThePetAndTheAvatar()
        {
            CharacterManager.RefreshCollection();
            VehicleManager.RefreshCollection();
            PetManager.RefreshCollection();
            var avatar = new PlayerAvatar();
            avatar.PetSelection.Body = PetManager.GetPetItem<PetBodyDefinition>("PetDog");
            avatar.PetSelection.EyeColor = 99;
            avatar.Selection.Features.EyeColor = avatar.Selection.Features.HairColor = avatar.Selection.Features.SkinColor = 99;

            // The stage's player and pet prefabs, as StageScript.LoadPlayer instantiates them.
            var pet = Object.Instantiate(ShopManager.LoadResourceGameObject("base", "Pet", "Pets/")).GetComponent<PetBody>();
            pet.SetPet(avatar.PetSelection, false);
            Assert.NotNull(pet.BodyInstance);
            var body = Object.Instantiate(ShopManager.LoadResourceGameObject("base", "Player", "Characters/")).GetComponent<CharacterBody>();
            body.SetAvatar(avatar.Selection, false);
            Assert.NotNull(body.BodyInstance);
        }

        // Farmhands: the look comes from the farm's farmhand body and the hiring building's seed, so every peer
        // dresses the same farmhand alike, with body, head and hair of the one body type.
        [Fact]
        public void FarmhandLookFollowsTheSeedAndTheSavedBody()
        {
            CharacterManager.RefreshCollection();
            var clothes = Resources.Load<FarmhandClothesDefinition>("FarmhandClothes");
            var saved = new XElement("Farmhand");
            new FarmhandSelection().ToXml(saved);
            var farmhand = FarmhandSelection.FromXml(saved);

            bool male = false, female = false;
            for (long seed = 0; seed < 16; seed++)
            {
                CharacterSelection look = clothes.GetSelection(seed, farmhand);
                CharacterSelection again = clothes.GetSelection(seed, new FarmhandSelection());
                BodyTypes type = look.Features.BodyType;
                Assert.Equal(type, again.Features.BodyType);
                Assert.Equal(look.Features.Scale, again.Features.Scale);
                Assert.Equal(new[] { type, type, type }, new[] { look.Body.BodyType, look.Head.BodyType, look.Hair.BodyType });
                male |= type == BodyTypes.Male;
                female |= type == BodyTypes.Female;
            }
            Assert.True(male && female);
        }
    }
}

/*
 * Checks the picture picker's flow from the source popup, through the permission check, to the
 * returned photo. The camera photo, gallery photo and permission answers come from environment
 * variables that Set writes before each pick. The popup is read and tapped while the pick task is
 * still pending. The finally block clears the variables and deletes the temporary photo so later
 * tests start clean.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObviVik.Controls.Helpers;
using Rg.Plugins.Popup.Services;
using Xunit;
using static Tests.Controls.Person;

namespace Tests.Controls
{
    [Collection("Forms")]
    public class PicturePickerTests
    {
        /// <summary>
        /// Only the camera permission answer varies; storage read is always granted. Passing null
        /// removes a variable.
        /// </summary>
        private static void Set(string camera, string gallery, string cameraAnswer)
        {
            Environment.SetEnvironmentVariable("OBVIVIK_CAMERA_PHOTO", camera);
            Environment.SetEnvironmentVariable("OBVIVIK_GALLERY_PHOTO", gallery);
            Environment.SetEnvironmentVariable("OBVIVIK_PERMISSION_CAMERA", cameraAnswer);
            Environment.SetEnvironmentVariable("OBVIVIK_PERMISSION_STORAGEREAD", "Granted");
        }

        [Fact]
        public async Task PicturePickerAsksForTheSourceChecksThePermissionAndReturnsThePhoto()
        {
            TestStartup.Start();
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            try
            {
                // The gallery path names a file that does not exist, and the test expects a
                // gallery pick to come back cancelled.
                Set(photo, photo + ".none", "Denied");
                var pick = PicturePicker.PickPicture();
                Assert.Equal("Photo|Comment voulez vous choisir la photo ?|Annuler|Galerie|Caméra", TopPopup.Texts());
                Tap("Caméra");
                // Denied camera permission gives an error result that carries the picker's
                // missing-camera-permission message, compared here against the text of a fresh
                // instance.
                using (var refused = await pick)
                    Assert.Equal(new PicturePicker().ErrorMissingCameraPermission, refused.Error);

                Set(photo, photo + ".none", "Granted");
                pick = PicturePicker.PickPicture();
                Tap("Caméra");
                using (var taken = await pick)
                    Assert.Equal(new byte[] { 1, 2, 3 }, await taken.AsByteArray());

                pick = PicturePicker.PickPicture();
                Tap("Galerie");
                Assert.True((await pick).IsCancelled);

                pick = PicturePicker.PickPicture();
                Tap("Annuler");
                Assert.True((await pick).IsCancelled);

                // With no camera variable and a readable gallery photo, the pick completes and
                // succeeds without any tap, and no popup is left on the stack.
                Set(null, photo, null);
                using (var picked = await PicturePicker.PickPicture())
                    Assert.True(picked.IsSuccess);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
            }
            finally
            {
                Set(null, null, null);
                File.Delete(photo);
            }
        }
    }
}

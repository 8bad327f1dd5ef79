/*
 * Checks a Xamarin.Essentials permission and asks the user only when needed. Each status is logged
 * to the console, and the method returns true only for Granted. The receiver is ignored; it only
 * lets the method be called as this.CheckOrRequestPermission<T>() from any object.
 */
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObviVik.Controls.Extensions
{
    public static class PermissionExtensions
    {
        public static async Task<bool> CheckOrRequestPermission<TPermission>(this object c)
            where TPermission : Permissions.BasePermission, new()
        {
            var permission = await Permissions.CheckStatusAsync<TPermission>();
            Console.WriteLine($"Permission {typeof(TPermission).Name}: {permission}");

            if (permission == PermissionStatus.Granted)
            {
                return true;
            }

            // On iOS, any known status that is not Granted, such as Denied, returns false without
            // asking again. There, only Unknown leads to a request.
            if (DeviceInfo.Platform == DevicePlatform.iOS && permission != PermissionStatus.Unknown)
            {
                return false;
            }

            permission = await Permissions.RequestAsync<TPermission>();
            Console.WriteLine($"Requested permission {typeof(TPermission).Name}: {permission}");

            return permission == PermissionStatus.Granted;
        }
    }
}

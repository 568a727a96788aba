/*
 * Forwards info, warning and error messages, with or without an exception, unchanged to
 * PluginContext.Log, giving the plugin's helpers one short logging entry point.
 */
using System;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    public static class Log
    {
        public static void Info(string message)
        {
            PluginContext.Log.Info(message);
        }

        public static void Warn(string message)
        {
            PluginContext.Log.Warn(message);
        }

        public static void Error(string message)
        {
            PluginContext.Log.Error(message);
        }

        public static void Error(string message, Exception e)
        {
            PluginContext.Log.Error(message, e);
        }
    }
}

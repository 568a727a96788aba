/*
 * Static wrappers that pass info, warning and error messages, optionally with an exception, to the
 * plugin context's logger.
 */
using System;
using Brarovo.Front.Api.EfstaFr.Service.CashRegister;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    public static class Log
    {
        public static void Info(string message) {
            PluginContext.Log.Info(message);
        }

        public static void Warn(string message) {
            PluginContext.Log.Warn(message);
        }

        public static void Error(string message) {
            PluginContext.Log.Error(message);
        }

        public static void Error(string message, Exception e) {
            PluginContext.Log.Error(message, e);
        }
    }
}

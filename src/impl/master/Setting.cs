/*
 * Get returns the same constant string whatever name it is given, and Navi has no effect.
 */
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ios.define;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios.master
{
    class DefaultSetting
    {
        public static string Get(string name)
        {
            return "";
            
        }
        public void Navi()
        {
        }
    }
    
 }

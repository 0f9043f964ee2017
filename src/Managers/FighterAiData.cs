/*
 * Reads one tab-separated record of byte part IDs for an AI fighter. Field 0 is skipped and field
 * 1 is the engine. The last two fields are the shield and armour, and every field between them is
 * a weapon. The properties only expose what the constructor parsed.
 */
using System;

namespace SpaceSalvagerBeta.Managers
{
    public struct FighterAIData
    {
        private byte mEngineID;
        private byte mShieldID;
        private byte mArmourID;
        private byte[] mWeaponID;

        public byte EngineID { get { return mEngineID; } }
        public byte ShieldID { get { return mShieldID; } }
        public byte ArmourID { get { return mArmourID; } }
        public byte[] WeaponID { get { return mWeaponID; } }
        
        public FighterAIData(string data)
        {
            string[] dataItems = data.Split('\t');

            int key = 1;
            mEngineID = (byte)int.Parse(dataItems[key]);
            key++;

            // The weapon count is every field after the engine except the final two. For example,
            // with six fields "x,3,7,8,2,5" the engine is 3, the weapons are [7,8], the shield is
            // 2 and the armour is 5. With fewer than three fields the size is negative and the
            // constructor throws.
            mWeaponID = new byte[dataItems.Length - key - 2];
            for (int i = 0; i < mWeaponID.Length; i++)
            {
                mWeaponID[i] = (byte)int.Parse(dataItems[key]);
                key++;
            }

            mShieldID = (byte)int.Parse(dataItems[key]);
            key++;
            mArmourID = (byte)int.Parse(dataItems[key]);
            key++;
        }
    }
}

/*
 * Resolves an animal ID to one of eight behaviour types and copies that type's movement and
 * sensing values into public fields. The constructor looks the ID up in typeById and falls back to
 * type 3001, with a log message, when the ID is unknown. It then reads seven named values for that
 * type from typeParams. Both tables are instance fields, so each AnimalType builds its own copies.
 */
using Island;
using System.Collections.Generic;

namespace Island.Model
{
	public class AnimalType {

		/// <summary>
		/// Key into typeParams; the constructor always sets it to one of 3001–3008, because every
		/// typeById value and the fallback fall in that range.
		/// </summary>
		public int type_id; //3001

		public float RunVelocity;		//走り速度
		public float WalkVelocity;		//歩き速度
		public float AttackType;		//攻撃タイプ
		public float SenseType;		//索敵タイプ
		public float SenseRadius;		//索敵距離
		public float SenseAngle;		//索敵角度
		public float ActionType;		//行動タイプ

		//動物IDとタイプID
		Dictionary<int,int> typeById = new Dictionary<int,int>() {
			{100101,3001},
			{100201,3005},
			{100301,3007},
			{100401,3004},
			{100501,3008},
			{100601,3002},
			{100701,3003},
			{100801,3006},
			{100901,3001},
			{101001,3003},
			{101101,3002},
			{101201,3001},
			{101301,3001},
			{101401,3001},
			{101501,3005},
			{101601,3007},
			{101701,3004},
			{101801,3008},
			{101901,3002},
			{102001,3003},
			{102101,3006},
			{102201,3001},
			{102301,3003},
			{102401,3002},
			{102501,3001},
			{102601,3001},
			{102701,3001},
			{102801,3005},
			{102901,3007},
			{103001,3004},
			{103101,3008},
			{103201,3002},
			{103301,3003},
			{103401,3006},
			{103501,3001},
			{103601,3003},
			{103701,3002},
			{103801,3001},
			{103901,3001},
			{104001,3001},
			{104101,3005},
			{104201,3007},
			{104301,3004},
			{104401,3008},
			{104501,3002},
			{104601,3003},
			{104701,3006},
			{104801,3001},
			{104901,3003},
			{105001,3002},
			{105101,3001},
			{105201,3001}
		};


		/// <summary>
		/// Each inner dictionary must hold all seven keys the constructor reads, and every type ID
		/// used in typeById needs an entry, or the indexer throws KeyNotFoundException.
		/// </summary>
		Dictionary<int, Dictionary<string,float>> typeParams = new Dictionary<int, Dictionary<string, float>>() {
			{
				3001,new Dictionary<string,float>() {
					//走る移動速度(m/s) 単位m/s
					//歩く移動速度 単位m/s
					//攻撃タイプ
					//索敵タイプ
					//索敵距離
					//索敵角度
					//行動タイプ
					{"RunVelocity",4.0f},
					{"WalkVelocity",1.0f},
					{"AttackType",1.0f},
					{"SenseType",1.0f},
					{"SenseRadius",6.0f},
					{"SenseAngle",120.0f},
					{"ActionType",1.0f}
				}
			},
			{
				3002,new Dictionary<string,float>() {
					{"RunVelocity",3.0f},
					{"WalkVelocity",1.0f},
					{"AttackType",1.0f},
					{"SenseType",1.0f},
					{"SenseRadius",4.0f},
					{"SenseAngle",60.0f},
					{"ActionType",1.0f}
				}
			},
			{
				3003,new Dictionary<string,float>() {
					{"RunVelocity",2.0f},
					{"WalkVelocity",1.0f},
					{"AttackType",1.0f},
					{"SenseType",1.0f},
					{"SenseRadius",4.0f},
					{"SenseAngle",60.0f},
					{"ActionType",1.0f}
				}
			},
			{
				3004,new Dictionary<string,float>() {
					{"RunVelocity",4.0f},
					{"WalkVelocity",1.5f},
					{"AttackType",2.0f},
					{"SenseType",1.0f},
					{"SenseRadius",3.0f},
					{"SenseAngle",45.0f},
					{"ActionType",1.0f}
				}
			},
			{
				3005,new Dictionary<string,float>() {
					{"RunVelocity",5.0f},
					{"WalkVelocity",1.0f},
					{"AttackType",4.0f},
					{"SenseType",4.0f},
					{"SenseRadius",6.0f},
					{"SenseAngle",180.0f},
					{"ActionType",1.0f}
				}
			},
			{
				3006,new Dictionary<string,float>() {
					{"RunVelocity",4.0f},
					{"WalkVelocity",1.0f},
					{"AttackType",4.0f},
					{"SenseType",4.0f},
					{"SenseRadius",3.0f},
					{"SenseAngle",0.0f},
					{"ActionType",2.0f}
				}
			},
			{
				3007,new Dictionary<string,float>() {
					{"RunVelocity",6.0f},
					{"WalkVelocity",0.7f},
					{"AttackType",5.0f},
					{"SenseType",3.0f},
					{"SenseRadius",2.0f},
					{"SenseAngle",0.0f},
					{"ActionType",1.0f}
				}
			},
			{
				3008,new Dictionary<string,float>() {
					{"RunVelocity",3.5f},
					{"WalkVelocity",1.5f},
					{"AttackType",0.0f},
					{"SenseType",4.0f},
					{"SenseRadius",4.0f},
					{"SenseAngle",180.0f},
					{"ActionType",2.0f}
				}
			}
		};

		/// <summary>
		/// Example: animal_id 100201 maps to 3005, so RunVelocity becomes 5.0 and SenseAngle 180.
		/// An unlisted ID such as 999 logs and takes 3001's values, so RunVelocity becomes 4.0.
		/// </summary>
		public AnimalType (int animal_id) {
			// ContainsKey guards the lookup, so an unknown ID never throws here.
			if (typeById.ContainsKey(animal_id)) {
				type_id = typeById[animal_id];
			} else {
				UnityEngine.Debug.Log("animal_id : " + animal_id + " is invalid.");
				type_id = 3001; //デフォルト
			}
			// type_id is guaranteed to be a typeParams key by this point, so only a missing
			// parameter name could fail.
			RunVelocity = typeParams[type_id]["RunVelocity"];
			WalkVelocity = typeParams[type_id]["WalkVelocity"];
			AttackType = typeParams[type_id]["AttackType"];
			SenseType = typeParams[type_id]["SenseType"];
			SenseRadius = typeParams[type_id]["SenseRadius"];
			SenseAngle = typeParams[type_id]["SenseAngle"];
			ActionType = typeParams[type_id]["ActionType"];
		}
	}
}

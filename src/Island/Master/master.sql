-- Master data (plain SQL, SQLite). List columns (*_pairs, next_*, animal_make_item) hold JSON text.
-- avatar_type = digits 2-3 of avatar_id: 1 Hat, 2 Face, 3 FullFace, 4 Accessory, 5 Tops, 6 Bottoms, 7 OnePiece, 8 Shoes, 9 Hair.
-- looks_type: 1 Eyebrow, 2 Eye, 3 Mouth, 4 Hair, 5 HairColor, 6 EyeColor, 7 SkinColor. sex: 1 male, 2 female, 3 both.
-- resource_type: 1 Item, 2 Facility, 3 Coin, 4 Diamond. gather_type: 1 Tree, 2 Mine, 3 Fishing, 4 Hunting.
CREATE TABLE m_item (item_id INTEGER PRIMARY KEY, name TEXT, description TEXT, sub_description TEXT, category1 INTEGER, category2 INTEGER,
  rarity INTEGER, hold_max INTEGER, stamina INTEGER, tension INTEGER, camp_effect_value INTEGER, quest_effect_value INTEGER, gather_type INTEGER,
  avatar_id INTEGER, avatar_combine_id INTEGER, diamond_cnt INTEGER, kiosk_price INTEGER, manured_flag INTEGER);
INSERT INTO m_item VALUES
 (1030299,'木の枝','細い木の枝','素材',1,1,1,999,0,0,0,0,1,0,0,1,10,0),
 (1030327,'わら','乾いたわら','素材',1,1,1,999,0,0,0,0,0,0,0,1,10,0),
 (1030577,'折れた板','古い板きれ','素材',1,1,1,999,0,0,0,0,2,0,0,1,10,0),
 (1010068,'木の丸太','丈夫な丸太','素材',1,2,2,999,0,0,0,0,1,0,0,2,30,0),
 (1010106,'オビンゴ','キャンプを広げる道具','道具',1,2,3,99,0,0,0,0,0,0,0,10,0,0),
 (1060588,'使い捨てライター','火をつける道具','道具',1,2,1,99,0,0,0,0,0,0,0,2,20,0),
 (2010306,'アライグマリュック','かわいいリュック','道具',1,2,2,9,0,0,0,0,0,0,0,5,0,0),
 (1040001,'肥料','作物がよく育つ','肥料',1,3,2,99,0,0,0,0,0,0,0,2,50,1),
 (1050001,'さつまいもの苗','畑に植える','苗',1,3,1,99,0,0,0,0,0,0,0,1,20,0),
 (1070001,'羊毛','ふわふわの毛','素材',1,1,2,999,0,0,0,0,0,0,0,2,30,0),
 (1050195,'さつまいも','ほくほくのいも','食べ物',2,1,1,999,20,0,20,10,0,0,0,1,20,0),
 (1032151,'特大ヤシの実','大きなヤシの実','食べ物',2,1,3,99,50,50,50,30,1,0,0,5,100,0),
 (5012145,'焼きいも','あまい焼きいも','食べ物',2,1,2,99,100,100,100,50,0,0,0,3,100,0),
 (5012150,'ヤシの実ジュース','元気が出る','食べ物',2,1,3,99,100,100,100,50,0,0,0,3,150,0),
 (1060103,'空き缶','ゴミ','ゴミ',3,1,1,99,0,0,0,0,0,0,0,1,0,0),
 (2061923,'ビニール袋','ゴミ','ゴミ',3,1,1,99,0,0,0,0,0,0,0,1,0,0),
 (3061924,'ペットボトル','ゴミ','ゴミ',3,1,1,99,0,0,0,0,0,0,0,1,0,0),
 (4061925,'古タイヤ','ゴミ','ゴミ',3,1,1,99,0,0,0,0,0,0,0,1,0,0),
 (5061926,'壊れた傘','ゴミ','ゴミ',3,1,1,99,0,0,0,0,0,0,0,1,0,0),
 (1071765,'Tシャツ','男の子の服','トップス',4,1,1,9,0,0,0,0,0,105000001,0,5,0,0),
 (1071779,'半ズボン','男の子の服','ボトムス',4,1,1,9,0,0,0,0,0,106000001,0,5,0,0),
 (1071844,'ワンピース','女の子の服','ワンピース',4,1,1,9,0,0,0,0,0,207000001,0,5,0,0),
 (1071838,'サンダル','みんなの靴','くつ',4,1,1,9,0,0,0,0,0,308000001,0,5,0,0),
 (1071001,'麦わら帽子','夏の帽子','ぼうし',4,1,2,9,0,0,0,0,0,301000001,0,5,200,0),
 (1071002,'ボーダーシャツ','しましまの服','トップス',4,1,2,9,0,0,0,0,0,305000001,0,5,200,0),
 (1071003,'ジーンズ','丈夫なズボン','ボトムス',4,1,2,9,0,0,0,0,0,306000001,0,5,200,0),
 (1071004,'貝のネックレス','海の飾り','アクセサリー',4,1,2,9,0,0,0,0,0,304000001,0,5,200,0),
 (1071005,'長ぐつ','雨の日の靴','くつ',4,1,2,9,0,0,0,0,0,308000002,0,5,200,0),
 (1071006,'麦わら帽子の型紙','仕立て台で帽子を作る','型紙',1,2,2,9,0,0,0,0,0,0,5,5,0,0),
 (1030600,'つり糸','魚をつる糸','道具',1,1,1,999,0,0,0,0,3,0,0,1,10,0),
 (1030601,'木のやり','動物をかるやり','道具',1,1,1,999,0,0,0,0,4,0,0,1,10,0),
 (1050300,'魚','とれたての魚','食べ物',2,1,1,999,30,30,30,20,0,0,0,1,20,0);

CREATE TABLE m_avatar (avatar_id INTEGER PRIMARY KEY, avatar_type INTEGER, sex INTEGER);
INSERT INTO m_avatar VALUES (105000001,5,1),(106000001,6,1),(207000001,7,2),(308000001,8,3),(301000001,1,3),(305000001,5,3),
 (306000001,6,3),(304000001,4,3),(308000002,8,3),(309000002,9,3);

CREATE TABLE m_looks (looks_id INTEGER PRIMARY KEY, looks_type INTEGER, sex INTEGER, avatar_id INTEGER, diamond_cnt INTEGER, initial_flag INTEGER);
INSERT INTO m_looks VALUES (1030001,1,3,103000001,0,1),(1030002,1,3,103000002,10,0),(2010003,2,1,201000003,0,1),(2020001,2,2,202000001,0,1),
 (2010004,2,1,201000004,10,0),(3030001,3,3,303000001,0,1),(3030002,3,3,303000002,10,0),(4030001,4,1,109000001,0,1),(4030018,4,2,209000018,0,1),
 (4030002,4,3,309000002,20,0),(4030035,4,3,309000035,0,0);

CREATE TABLE m_looks_color (color_id INTEGER PRIMARY KEY, looks_type INTEGER, r INTEGER, g INTEGER, b INTEGER, diamond_cnt INTEGER,
  hair_flag INTEGER, eye_flag INTEGER, skin_flag INTEGER, initial_flag INTEGER);
INSERT INTO m_looks_color VALUES (1,5,60,40,30,0,1,0,0,1),(2,5,200,150,60,10,1,0,0,0),(17,6,40,30,30,0,0,1,0,1),(18,6,40,90,160,10,0,1,0,0),
 (34,7,250,220,190,0,0,0,1,1),(35,7,200,150,110,10,0,0,1,0);

CREATE TABLE m_facility (obj_id INTEGER, obj_lv INTEGER, obj_type INTEGER, name TEXT, description TEXT, cost INTEGER, need_coin INTEGER,
  need_time INTEGER, need_user_lv INTEGER, item_pairs TEXT, del_item_pairs TEXT, del_exp INTEGER, exp INTEGER, input_recipe_cnt INTEGER,
  combine_stock_cnt_init INTEGER, combine_stock_cnt_max INTEGER, animal_cnt_max INTEGER, animal_make_item TEXT, width INTEGER, height INTEGER,
  tall REAL, movable INTEGER, upgradable INTEGER, storable INTEGER, buildable INTEGER, kiosk_price INTEGER, PRIMARY KEY (obj_id, obj_lv));
INSERT INTO m_facility VALUES
 (1010001,1,101,'小屋','寝泊まりする小屋',10,0,60,1,'[{"item_id":1030299,"amount":1}]','[]',0,100,0,0,0,0,'[]',2,2,1.5,1,1,0,1,0),
 (1010001,2,101,'大きな小屋','広くなった小屋',15,500,300,2,'[{"item_id":1010068,"amount":2}]','[]',0,200,0,0,0,0,'[]',2,2,2.0,1,0,0,1,0),
 (3040001,1,308,'かまど','焼いたり煮たりする',5,100,30,1,'[{"item_id":1030299,"amount":1}]','[]',0,5,3,2,4,0,'[]',2,2,1.0,1,0,1,1,300),
 (3050001,1,305,'畑','苗を植えて育てる',3,50,10,1,'[]','[]',0,3,1,1,1,0,'[]',2,2,0.2,1,0,1,1,100),
 (3060001,1,306,'羊小屋','羊を飼う',8,300,60,2,'[{"item_id":1010068,"amount":1}]','[]',0,8,0,3,3,3,'[{"item_id":1070001,"amount":1}]',3,3,1.2,1,0,1,1,500),
 (3070001,1,307,'仕立て台','服を仕立てる',5,200,30,1,'[]','[]',0,5,1,1,2,0,'[]',2,2,1.0,1,0,1,1,300),
 (3090001,1,309,'みんなの作業台','みんなで作る',5,200,30,1,'[]','[]',0,5,1,1,1,0,'[]',2,2,1.0,1,0,1,1,300),
 (4010001,1,401,'木','じゃまな木',0,0,0,1,'[]','[{"item_id":1060588,"amount":1}]',5,0,0,0,0,0,'[]',1,1,2.0,0,0,0,0,0),
 (4010002,1,401,'木','じゃまな木',0,0,0,1,'[]','[{"item_id":1060588,"amount":1}]',5,0,0,0,0,0,'[]',1,1,2.0,0,0,0,0,0),
 (4010003,1,401,'木','じゃまな木',0,0,0,1,'[]','[{"item_id":1060588,"amount":1}]',5,0,0,0,0,0,'[]',1,1,2.0,0,0,0,0,0),
 (4010004,1,401,'木','じゃまな木',0,0,0,1,'[]','[{"item_id":1060588,"amount":1}]',5,0,0,0,0,0,'[]',1,1,2.0,0,0,0,0,0),
 (4010005,1,401,'岩','じゃまな岩',0,0,0,1,'[]','[{"item_id":1030577,"amount":1}]',5,0,0,0,0,0,'[]',1,1,1.0,0,0,0,0,0),
 (4010006,1,401,'岩','じゃまな岩',0,0,0,1,'[]','[{"item_id":1030577,"amount":1}]',5,0,0,0,0,0,'[]',1,1,1.0,0,0,0,0,0),
 (4010007,1,401,'岩','じゃまな岩',0,0,0,1,'[]','[{"item_id":1030577,"amount":1}]',5,0,0,0,0,0,'[]',1,1,1.0,0,0,0,0,0),
 (4010008,1,401,'岩','じゃまな岩',0,0,0,1,'[]','[{"item_id":1030577,"amount":1}]',5,0,0,0,0,0,'[]',1,1,1.0,0,0,0,0,0),
 (4010009,1,401,'岩','じゃまな岩',0,0,0,1,'[]','[{"item_id":1030577,"amount":1}]',5,0,0,0,0,0,'[]',1,1,1.0,0,0,0,0,0),
 (6010001,1,601,'花だん','きれいな花',1,20,0,1,'[]','[]',0,1,0,0,0,0,'[]',1,1,0.3,1,0,1,1,100),
 (8010001,1,801,'ゴミ','だれかのゴミ',0,0,0,1,'[]','[]',0,0,0,0,0,0,'[]',1,1,0.5,1,0,0,0,0),
 (8010001,2,801,'ゴミ','だれかのゴミ',0,0,0,1,'[]','[]',0,0,0,0,0,0,'[]',1,1,0.5,1,0,0,0,0),
 (8010001,3,801,'ゴミ','だれかのゴミ',0,0,0,1,'[]','[]',0,0,0,0,0,0,'[]',1,1,0.5,1,0,0,0,0),
 (8010001,4,801,'ゴミ','だれかのゴミ',0,0,0,1,'[]','[]',0,0,0,0,0,0,'[]',1,1,0.5,1,0,0,0,0);
-- quest_storage_max: the rucksack size the home (1010001) allows
ALTER TABLE m_facility ADD COLUMN quest_storage_max INTEGER DEFAULT 0;
UPDATE m_facility SET quest_storage_max = 40 WHERE obj_id = 1010001;

CREATE TABLE m_recipe (combine_id INTEGER PRIMARY KEY, obj_id INTEGER, need_user_lv INTEGER, need_time INTEGER, exp INTEGER, in_item_pairs TEXT, out_item_pairs TEXT);
INSERT INTO m_recipe VALUES
 (1,3040001,1,60,5,'[{"item_id":1030299,"amount":2}]','[{"item_id":1010068,"amount":1}]'),
 (2,3040001,1,120,8,'[{"item_id":1050195,"amount":2}]','[{"item_id":5012145,"amount":1}]'),
 (3,3050001,1,180,6,'[{"item_id":1050001,"amount":1}]','[{"item_id":1050195,"amount":3}]'),
 (4,3060001,1,300,10,'[{"item_id":1030327,"amount":1}]','[{"item_id":1070001,"amount":1}]'),
 (5,3070001,1,120,10,'[{"item_id":1071006,"amount":1},{"item_id":1070001,"amount":2}]','[{"item_id":1071001,"amount":1}]'),
 (6,3090001,1,600,20,'[{"item_id":1010068,"amount":3}]','[{"item_id":1010106,"amount":1}]'),
 (7,3050001,1,180,6,'[{"item_id":1050001,"amount":1}]','[{"item_id":1050001,"amount":1},{"item_id":1050195,"amount":3}]');

CREATE TABLE m_user_lv (lv INTEGER PRIMARY KEY, exp INTEGER, cost INTEGER, follow_max INTEGER);
INSERT INTO m_user_lv VALUES (1,0,30,10),(2,100,40,15),(3,300,50,20),(4,600,60,25),(5,1000,70,30),(6,1500,80,35),(7,2100,90,40),(8,2800,100,45),
 (9,3600,110,50),(10,4500,120,55),(11,0,120,55);
-- max placement count of obj_id from level lv on
CREATE TABLE m_user_lv_placement (lv INTEGER, obj_id INTEGER, max_count INTEGER);
INSERT INTO m_user_lv_placement VALUES (1,1010001,1),(1,3040001,2),(1,3050001,4),(1,3060001,1),(1,3070001,1),(1,3090001,1),(1,4010001,99),
 (1,4010002,99),(1,4010003,99),(1,4010004,99),(1,4010005,99),(1,4010006,99),(1,4010007,99),(1,4010008,99),(1,4010009,99),
 (1,6010001,10),(1,8010001,99),(3,3050001,8);

CREATE TABLE m_mission_category (category_id INTEGER PRIMARY KEY, name TEXT, unlock_coin INTEGER, reward_diamond INTEGER, test_flag INTEGER,
  open_flag INTEGER, lock_flag INTEGER);
INSERT INTO m_mission_category VALUES (1,'はじまりのキャンプ',0,5,0,1,0),(2,'森の探索',500,5,0,1,1);

CREATE TABLE m_mission (mission_id INTEGER PRIMARY KEY, category_id INTEGER, name TEXT, description TEXT, sub_description TEXT, mission_type INTEGER,
  target_cd INTEGER, target_id INTEGER, clear_value INTEGER, stage_id INTEGER, max_player INTEGER, achievement_id TEXT, reward_diamond INTEGER,
  open_flag INTEGER, lock_flag INTEGER, next_open_missions TEXT, next_open_mission_categories TEXT, next_unlock_missions TEXT,
  next_unlock_mission_categories TEXT);
-- mission_type: 1 quest, 2 camp. target_cd: 1 gather target_id in stage_id (quest), 2 build obj target_id, 3 make item target_id
INSERT INTO m_mission VALUES
 (1,1,'かまどを作ろう','かまどを1つ建てる','かまどは料理に使う',2,2,3040001,1,0,1,'',3,1,0,'[2]','[]','[]','[]'),
 (2,1,'丸太を作ろう','かまどで丸太を2本作る','木の枝から作れる',2,3,1010068,2,0,1,'',3,0,0,'[]','[]','[]','[2]'),
 (11,2,'ヤシの実を集めよう','森で特大ヤシの実を1つ集める','みんなで行こう',1,1,1032151,1,1,4,'',5,1,0,'[]','[]','[]','[]'),
 (13,2,'木の枝を集めよう','森で木の枝を3つ集める','ひとりで行こう',1,1,1030299,3,1,1,'',5,1,0,'[]','[]','[]','[]'),
 (29,2,'森の奥へ行こう','森で特大ヤシの実を1つ見つける','ひとりで行こう',1,1,1032151,1,1,1,'',5,1,0,'[]','[]','[]','[]');

CREATE TABLE m_mission_sub (sub_mission_id INTEGER PRIMARY KEY, mission_id INTEGER, name TEXT, target_cd INTEGER, target_id INTEGER, clear_value INTEGER);
INSERT INTO m_mission_sub VALUES (1101,11,'木の枝を3つ集める',1,1030299,3),(1102,11,'1人でクリアする',4,0,1);

CREATE TABLE m_map (map_id INTEGER PRIMARY KEY, name TEXT);
INSERT INTO m_map VALUES (1,'ヤシの実島');

CREATE TABLE m_stage (stage_id INTEGER PRIMARY KEY, map_id INTEGER, name TEXT, stamina_enter INTEGER, tile_set_id INTEGER, mission_time INTEGER,
  clear_type INTEGER, clear_item_id INTEGER, clear_item_amount INTEGER, stamina_move INTEGER);
-- mission_time: the hour of the day the quest begins at; stamina_move: what two seconds of walking cost
INSERT INTO m_stage VALUES (1,1,'はじまりの森',50,1,12,0,1032151,1,20);

CREATE TABLE m_stage_tile (tile_set_id INTEGER, x INTEGER, y INTEGER, tile_code TEXT, start_flag INTEGER, goal_flag INTEGER, rotation INTEGER);
INSERT INTO m_stage_tile VALUES (1,1,1,'forest_01',1,0,0),(1,2,1,'forest_02',0,0,90),(1,2,2,'forest_03',0,1,0);

-- each gather object stands on the tile (x, y) at its kind's placeholder place (an animal: its nav point)
CREATE TABLE m_gather_object (gather_object_id INTEGER PRIMARY KEY, stage_id INTEGER, gather_type INTEGER, animal_id INTEGER, prefab_name TEXT, hp INTEGER,
  x INTEGER, y INTEGER, place INTEGER);
INSERT INTO m_gather_object VALUES (1,1,1,0,'Tree01',3,1,1,1),(2,1,2,0,'Rock01',5,1,1,1),(3,1,4,100101,'Boar',10,2,2,1),(4,1,3,0,'Fish01',3,2,1,1),
 (5,1,4,100801,'Deer',5,2,1,2);

CREATE TABLE m_gather_item (gather_object_id INTEGER, item_id INTEGER, amount INTEGER, rate INTEGER);
INSERT INTO m_gather_item VALUES (1,1030299,1,100),(1,1032151,1,30),(2,1030577,1,100),(3,1010068,1,50),(4,1050300,1,100);

-- the field items lying on the tile (x, y), one an area, at (item_x, item_y) on the tile
CREATE TABLE m_stage_item (tile_set_id INTEGER, x INTEGER, y INTEGER, area_index INTEGER, item_id INTEGER, amount INTEGER, item_x REAL, item_y REAL);
INSERT INTO m_stage_item VALUES (1,1,1,0,1030299,1,2,2),(1,1,1,1,5012145,1,-2,2),(1,2,1,0,1030600,1,2,2),(1,2,1,1,1030601,1,-2,2);

CREATE TABLE m_npc (npc_id INTEGER PRIMARY KEY, name TEXT, sex INTEGER, hair INTEGER, eyebrow INTEGER, eye INTEGER, mouth INTEGER, hair_color INTEGER,
  eye_color INTEGER, skin_color INTEGER, ava_hat INTEGER, ava_face INTEGER, ava_full_face INTEGER, ava_tops INTEGER, ava_bottoms INTEGER,
  ava_one_piece INTEGER, ava_shoes INTEGER, ava_accessory INTEGER);
INSERT INTO m_npc VALUES (1,'運び屋のトム',1,4030001,1030001,2010003,3030001,1,17,34,1071001,0,0,1071765,1071779,0,1071838,0),
 (2,'売店のハナ',2,4030018,1030001,2020001,3030001,2,17,35,0,0,0,0,0,1071844,1071838,1071004),
 (3,'旅の商人',1,4030002,1030001,2010004,3030001,2,18,34,1071001,0,0,1071002,1071003,0,1071005,1071004);

CREATE TABLE m_scenario (scenario_id INTEGER, order_id INTEGER, chara_text TEXT, chara_img_id INTEGER, resource_type INTEGER, resource_id INTEGER);
INSERT INTO m_scenario VALUES (1,1,'よくがんばったね！',4,0,0),(1,2,'ごほうびに特大ヤシの実をあげる！',6,1,1032151);

CREATE TABLE m_item_collection_reward (category1 INTEGER, category2 INTEGER, value INTEGER, resource_type INTEGER, resource_id INTEGER, amount INTEGER);
INSERT INTO m_item_collection_reward VALUES (1,0,5,4,0,5),(1,1,3,3,0,500),(2,0,2,1,1040001,3);

CREATE TABLE m_kiosk_display (id INTEGER PRIMARY KEY, item_id INTEGER, amount INTEGER, price INTEGER, sell_date TEXT, cm_flag INTEGER,
  cm_end_date TEXT, buy_flag INTEGER, buy_user_id INTEGER, buy_date TEXT);
INSERT INTO m_kiosk_display VALUES (1,5012145,1,100,'2015-04-01 00:00:00',0,'',0,0,''),(2,1040001,5,50,'2015-04-01 00:00:00',1,'2015-04-08 00:00:00',0,0,'');

-- what the server sells: coins for diamonds, diamonds for money (price in yen)
CREATE TABLE m_shop_coin (product_id INTEGER PRIMARY KEY, diamond INTEGER, amount_paid INTEGER, amount_free INTEGER);
INSERT INTO m_shop_coin VALUES (1,5,2500,0),(2,20,10000,1000),(3,50,25000,5000);
CREATE TABLE m_billing (product_id TEXT PRIMARY KEY, title TEXT, sub_title TEXT, amount_paid INTEGER, amount_free INTEGER, price INTEGER, enable INTEGER);
INSERT INTO m_billing VALUES ('island.diamond.10','ダイヤ10個','',10,0,120,1),('island.diamond.55','ダイヤ55個','5個おまけ',50,5,600,1),
 ('island.diamond.120','ダイヤ120個','20個おまけ',100,20,1200,1);

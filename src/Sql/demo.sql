-- 软件Demo版的演示数据：手牌与房间
REPLACE INTO base_hand_info (i_id, v_no, i_status) VALUES (9001, 'A001', 0), (9002, 'A002', 0), (9003, 'A003', 0);
REPLACE INTO base_room_info (i_id, v_no, v_name, i_status) VALUES (9001, '101', '演示房间101', 0), (9002, '102', '演示房间102', 0);

-- 本地会员数据库的表结构，可重复执行
CREATE TABLE IF NOT EXISTS sys_shop_reg_info (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_enterprise_id VARCHAR(64) NULL,
  v_shop_no VARCHAR(64) NULL,
  v_reg_code TEXT NULL
);
CREATE TABLE IF NOT EXISTS sys_connection (
  i_id INT NOT NULL PRIMARY KEY,
  v_db_version VARCHAR(32) NULL
);
CREATE TABLE IF NOT EXISTS base_hand_info (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_no VARCHAR(32) NOT NULL,
  i_status INT NOT NULL DEFAULT 0,
  v_dd_no VARCHAR(64) NULL,
  f_dd_money DECIMAL(18,2) NOT NULL DEFAULT 0,
  f_room_money DECIMAL(18,2) NOT NULL DEFAULT 0,
  i_room_pk INT NOT NULL DEFAULT 0,
  i_guest_room_pk INT NOT NULL DEFAULT 0,
  v_zuhao_no VARCHAR(64) NULL,
  v_room_no VARCHAR(32) NULL
);
CREATE TABLE IF NOT EXISTS base_room_info (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_no VARCHAR(32) NOT NULL,
  v_name VARCHAR(64) NULL,
  i_status INT NOT NULL DEFAULT 0,
  v_dd_no VARCHAR(64) NULL,
  f_dd_money DECIMAL(18,2) NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS sys_logger_info (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  i_log_type INT NOT NULL DEFAULT 0,
  i_emp_pk INT NOT NULL DEFAULT 0,
  v_title VARCHAR(128) NULL,
  v_content TEXT NULL,
  i_level INT NOT NULL DEFAULT 0,
  dt_create_time DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS base_menu_permissions (
  i_id INT NOT NULL PRIMARY KEY,
  v_user_permissions_value INT NOT NULL,
  v_user_permissions_descript VARCHAR(128) NULL,
  i_user_permissions_status INT NOT NULL DEFAULT 1
);
CREATE TABLE IF NOT EXISTS tCC_Lock (
  i_id INT NOT NULL PRIMARY KEY,
  lock_name VARCHAR(64) NOT NULL,
  password VARCHAR(64) NULL,
  login_type VARCHAR(8) NULL
);
CREATE TABLE IF NOT EXISTS base_jccs (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_key VARCHAR(64) NOT NULL,
  v_group VARCHAR(64) NOT NULL,
  v_value VARCHAR(255) NULL,
  UNIQUE KEY uk_base_jccs (v_key, v_group)
);
CREATE TABLE IF NOT EXISTS front_office_parameter (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_key VARCHAR(64) NOT NULL,
  v_group VARCHAR(64) NOT NULL,
  v_value VARCHAR(255) NULL,
  UNIQUE KEY uk_front_office_parameter (v_key, v_group)
);
CREATE TABLE IF NOT EXISTS bill_info (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_bill_no VARCHAR(64) NOT NULL,
  f_deposit DECIMAL(18,2) NULL,
  dt_create_time DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS web_sjscjl (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_bill_no VARCHAR(64) NOT NULL,
  v_content TEXT NULL,
  i_status INT NOT NULL DEFAULT 0,
  dt_create_time DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS sys_server_work_user (
  v_emp_no VARCHAR(32) NOT NULL PRIMARY KEY,
  i_work_state INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS emp_clock_record (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_emp_no VARCHAR(32) NOT NULL,
  i_work_state INT NOT NULL DEFAULT 0,
  i_is_read INT NOT NULL DEFAULT 0,
  dt_clock_time DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS sys_client_site (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_site_name VARCHAR(64) NULL,
  v_mac VARCHAR(32) NULL
);
CREATE TABLE IF NOT EXISTS base_item_rule (
  i_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  v_name VARCHAR(64) NULL,
  i_status INT NOT NULL DEFAULT 1,
  dt_end_time DATETIME NULL
);
-- base rows
REPLACE INTO sys_connection (i_id, v_db_version) VALUES (1, '1.0.0.0');
REPLACE INTO base_menu_permissions (i_id, v_user_permissions_value, v_user_permissions_descript, i_user_permissions_status)
  VALUES (1, 1101, '数据库修复', 1), (2, 10137, '新增银行卡号', 1);
REPLACE INTO tCC_Lock (i_id, lock_name, password, login_type) VALUES (1, '频繁解锁日志管理', '888888', '1');
REPLACE INTO base_jccs (v_key, v_group, v_value)
  VALUES ('v_bell_device_enable', 'bell_setting', '0'), ('v_bell_device_config', 'bell_setting', '0');

-- One database for all three games: they share their players and one HIVE balance.
-- Load it as an administrator: mariadb -u root < schema.sql
CREATE DATABASE IF NOT EXISTS hive;
USE hive;

-- Players; rows are made outside these programs (see README.md). password is a BCrypt hash.
CREATE TABLE IF NOT EXISTS users (
    id INT AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(50) NOT NULL UNIQUE,
    password VARCHAR(255) NOT NULL,
    balance DOUBLE NOT NULL DEFAULT 0
);

-- Beat the Dealer (001)
CREATE TABLE IF NOT EXISTS btd_stats (
    user_id INT NOT NULL UNIQUE,
    games_played INT NOT NULL DEFAULT 0,
    games_won INT NOT NULL DEFAULT 0,
    total_won DOUBLE NOT NULL DEFAULT 0,
    FOREIGN KEY (user_id) REFERENCES users(id)
);

CREATE TABLE IF NOT EXISTS players (
    id INT AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(50) NOT NULL,
    amount_with_house DECIMAL(10,2) NOT NULL DEFAULT 0,
    beats_total INT NOT NULL DEFAULT 0
);

-- Blackjack 21 (002)
CREATE TABLE IF NOT EXISTS bj21game_results (
    user_id INT NOT NULL,
    result VARCHAR(20) NOT NULL,
    bet_amount INT NOT NULL,
    player_score INT NOT NULL,
    dealer_score INT NOT NULL,
    created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    FOREIGN KEY (user_id) REFERENCES users(id)
);

CREATE TABLE IF NOT EXISTS blackjack_stats (
    user_id INT NOT NULL UNIQUE,
    games_played INT NOT NULL DEFAULT 0,
    games_won INT NOT NULL DEFAULT 0,
    total_won DECIMAL(12,2) NOT NULL DEFAULT 0,
    FOREIGN KEY (user_id) REFERENCES users(id)
);

-- The local account that the App.config files connect as.
CREATE USER IF NOT EXISTS 'hive_app'@'localhost' IDENTIFIED BY 'hive_local';
GRANT SELECT, INSERT, UPDATE ON hive.* TO 'hive_app'@'localhost';
